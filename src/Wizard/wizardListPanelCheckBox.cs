/*
 * A check box entry. Eight images, one for each mix of checked and display state, are shared by
 * all instances and loaded in the constructor. GetGraphic chooses among them whenever the base
 * control re-syncs its picture. It is built in two-state mode, so a click through the base control
 * toggles Checked and the picture follows.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardListPanelCheckBox
        : WizardListPanelBaseControl
    {
        /// <summary>
        /// Static, so all check boxes share one set; each constructor assigns all eight again from
        /// the resources.
        /// </summary>
        private static Image _imageChecked;
        private static Image _imageCheckedOver;
        private static Image _imageCheckedDown;
        private static Image _imageCheckedDisabled;
        private static Image _imageNotChecked;
        private static Image _imageNotCheckedOver;
        private static Image _imageNotCheckedDown;
        private static Image _imageNotCheckedDisabled;

        //
        // ---------------------------------------------------------------------
        //      ctor
        // ---------------------------------------------------------------------
        //

        public WizardListPanelCheckBox(int paddingX,
                                       int widthMax,
                                       int heightMin,
                                       string name,
                                       string text,
                                       string description)
            : base(WizardData.ControlItem.Choice, false)
        {
            // Assigned before Initialize, because Initialize takes the graphic size from
            // _imageChecked and shows the first picture through GetGraphic.
            WizardListPanelCheckBox._imageChecked = Properties.Resources.choice_checkbox_checked;
            WizardListPanelCheckBox._imageCheckedOver = Properties.Resources.choice_checkbox_checked_over;
            WizardListPanelCheckBox._imageCheckedDown = Properties.Resources.choice_checkbox_checked_down;
            WizardListPanelCheckBox._imageCheckedDisabled = Properties.Resources.choice_checkbox_checked_disabled;
            WizardListPanelCheckBox._imageNotChecked = Properties.Resources.choice_checkbox_notchecked;
            WizardListPanelCheckBox._imageNotCheckedOver = Properties.Resources.choice_checkbox_notchecked_over;
            WizardListPanelCheckBox._imageNotCheckedDown = Properties.Resources.choice_checkbox_notchecked_down;
            WizardListPanelCheckBox._imageNotCheckedDisabled = Properties.Resources.choice_checkbox_notchecked_disabled;
            // Passing the checked image's size makes the base create a picture box of that size
            // and reserve its width plus the gap in front of the text.
            Initialize(paddingX,
                       widthMax,
                       heightMin,
                       name,
                       text,
                       description,
                       WizardListPanelCheckBox._imageChecked.Size,
                       null);
        }

        //
        // ---------------------------------------------------------------------
        //      protected methods
        // ---------------------------------------------------------------------
        //

        protected override Image GetGraphic(bool mouseDown, bool mouseHover)
        {
            // Disabled wins over pressed, pressed over hover, and hover over the plain picture;
            // within each, Checked picks the checked or unchecked version. A disabled, checked box
            // therefore shows _imageCheckedDisabled even while pressed.
            if (Enabled == false)
            {
                if (Checked == false)
                    return WizardListPanelCheckBox._imageNotCheckedDisabled;
                else
                    return WizardListPanelCheckBox._imageCheckedDisabled;
            }
            else if (mouseDown == true)
            {
                if (Checked == false)
                    return WizardListPanelCheckBox._imageNotCheckedDown;
                else
                    return WizardListPanelCheckBox._imageCheckedDown;
            }
            else if (mouseHover == true)
            {
                if (Checked == false)
                    return WizardListPanelCheckBox._imageNotCheckedOver;
                else
                    return WizardListPanelCheckBox._imageCheckedOver;
            }
            else
            {
                if (Checked == false)
                    return WizardListPanelCheckBox._imageNotChecked;
                else
                    return WizardListPanelCheckBox._imageChecked;
            }
        }
    }
}
