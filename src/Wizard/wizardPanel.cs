/*
 * A Panel that takes its fore and back colors from the wizard settings for its ControlItem when
 * the control is created.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardPanel
        : Panel
    {
        private WizardData.ControlItem _controlItem;

        //
        // ---------------------------------------------------------------------
        //      ctor
        // ---------------------------------------------------------------------
        //

        public WizardPanel()
            : base()
        {
        }

        //
        // ---------------------------------------------------------------------
        //      public properties
        // ---------------------------------------------------------------------
        //

        [Category("DI Custom")]
        [Description("The type of control this is, so proper colors are used")]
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
            // Only colors are applied, not a font. This class reads them nowhere else, so
            // ControlItem must be set before the control is created.
            ForeColor = WizardData.GetForeColor(ControlItem);
            BackColor = WizardData.GetBackColor(ControlItem);
            base.OnCreateControl();
        }
    }
}
