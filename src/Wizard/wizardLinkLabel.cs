/*
 * A LinkLabel whose link colors, fore and back colors and font come from the wizard settings for
 * its ControlItem. SetText marks one span of the text as a link and stores a target string on it.
 * Clicking the span passes that string to Process.Start.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardLinkLabel
        : LinkLabel
    {
        private WizardData.ControlItem _controlItem;

        //
        // ---------------------------------------------------------------------
        //      ctor
        // ---------------------------------------------------------------------
        //

        public WizardLinkLabel()
            : base()
        {
        }

        //
        // ---------------------------------------------------------------------
        //      public methods
        // ---------------------------------------------------------------------
        //

        public void ClearText()
        {
            // Empty text fails the checks in SetText, so this leaves plain empty text with no
            // link.
            SetText(string.Empty, 0, 0, string.Empty);
        }

        public void SetText(string text,
                            int startIndex,
                            int length,
                            string link)
        {
            Text = text;

            // A missing text or target, a negative start, an empty span or a span past the end
            // removes all links, so the label shows plain text. For "See help", start 4 and length
            // 4 end at 8 and pass, while start 5 and length 4 end at 9 and fail.
            if (string.IsNullOrEmpty(text) ||
                string.IsNullOrEmpty(link) ||
                startIndex < 0 ||
                length < 1 ||
                text.Length < startIndex + length)
            {
                if (Links != null)
                    Links.Clear();
            }
            else
            {
                // Assigning LinkArea leaves one link covering that span, which is why the target
                // can be stored on the first entry of Links.
                LinkArea = new LinkArea(startIndex, length);
                Links[0].LinkData = link;
            }
        }

        //
        // ---------------------------------------------------------------------
        //      public properties
        // ---------------------------------------------------------------------
        //

        [Category("DI Custom")]
        [Description("The type of control this is, so proper font size is used")]
        public WizardData.ControlItem ControlItem
        {
            get { return this._controlItem; }
            set { this._controlItem = value; }
        }

        //
        // ---------------------------------------------------------------------
        //      protected methods
        // ---------------------------------------------------------------------
        //

        protected override void OnCreateControl()
        {
            // Active, normal and visited links all use the same color, so a followed link keeps
            // its appearance.
            ActiveLinkColor = WizardData.GetLinkColor(ControlItem);
            ForeColor = WizardData.GetForeColor(ControlItem);
            BackColor = WizardData.GetBackColor(ControlItem);
            LinkBehavior = LinkBehavior.AlwaysUnderline;
            // Control creation can run again when the handle is created again, so the handler is
            // taken off before it is added, and a click launches the link once.
            LinkClicked -= wizard_LinkClicked;
            LinkClicked += wizard_LinkClicked;
            LinkColor = WizardData.GetLinkColor(ControlItem);
            VisitedLinkColor = WizardData.GetLinkColor(ControlItem);
            WizardData.SetFont(this, ControlItem);
            base.OnCreateControl();
        }

        //
        // ---------------------------------------------------------------------
        //      private methods
        // ---------------------------------------------------------------------
        //

        private void wizard_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The link data is launched only when it has a non-empty string form. Any
                // exception from starting it is caught and dropped, so no message is shown.
                if (e.Link != null && e.Link.LinkData != null && string.IsNullOrEmpty(e.Link.LinkData.ToString()) == false)
                {
                    Process.Start(e.Link.LinkData.ToString());
                }
            }
            catch
            {
            }
        }
    }
}
