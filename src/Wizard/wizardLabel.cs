/*
 * A Label whose colors and font come from the wizard settings for its ControlItem, applied when
 * the control is created, plus a switch that widens the right padding to leave room for a vertical
 * scrollbar.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardLabel
        : Label
    {
        private WizardData.ControlItem _controlItem;
        /// <summary>
        /// The padding in effect before room for the scrollbar was added; null while that extra
        /// padding is off.
        /// </summary>
        private Padding? _paddingOrig = null;

        //
        // ---------------------------------------------------------------------
        //      ctor
        // ---------------------------------------------------------------------
        //

        public WizardLabel()
            : base()
        {
        }

        //
        // ---------------------------------------------------------------------
        //      public properties
        // ---------------------------------------------------------------------
        //

        public bool PadForVerticalScrollbar
        {
            set
            {
                // Turning the switch off restores the saved padding and forgets it; turning it off
                // while it is already off changes nothing.
                if (value == false)
                {
                    if (this._paddingOrig != null)
                    {
                        Padding = this._paddingOrig.Value;
                        this._paddingOrig = null;
                    }
                }
                else
                {
                    // The original is saved only once, so setting true twice keeps the first
                    // padding. With an original of 3 on each side and a 17-pixel scrollbar width,
                    // the result is 3, 3, 15, 3.
                    if (this._paddingOrig == null)
                        this._paddingOrig = Padding;
                    Padding = new Padding(this._paddingOrig.Value.Left,
                                          this._paddingOrig.Value.Top,
                                          SystemInformation.VerticalScrollBarWidth - 2,
                                          this._paddingOrig.Value.Bottom);
                }
            }
        }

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
            // Styling happens only here, so ControlItem has to be set before the control is
            // created; this class does not apply a later change.
            ForeColor = WizardData.GetForeColor(ControlItem);
            BackColor = WizardData.GetBackColor(ControlItem);
            WizardData.SetFont(this, ControlItem);
            base.OnCreateControl();
        }
    }
}
