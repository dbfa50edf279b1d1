/*
 * A radio-button entry with the same structure as the check box. Eight shared images are loaded in
 * the constructor, and GetGraphic picks one from Enabled, the pressed and hover flags, and
 * Checked. The base is built in two-state mode, so a click toggles Checked, and clicking an entry
 * that is already checked clears it.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardListPanelRadioButton
        : WizardListPanelBaseControl
    {
        /// <summary>
        /// Shared by all radio-button entries; every constructor assigns all eight again from the
        /// resources.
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

        public WizardListPanelRadioButton(int paddingX,
                                          int widthMax,
                                          int heightMin,
                                          string name,
                                          string text,
                                          string description)
            : base(WizardData.ControlItem.Choice, false)
        {
            // Loaded before Initialize, which reads _imageChecked for the graphic size and calls
            // GetGraphic to show the first picture.
            WizardListPanelRadioButton._imageChecked = Properties.Resources.choice_radiobutton_checked;
            WizardListPanelRadioButton._imageCheckedOver = Properties.Resources.choice_radiobutton_checked_over;
            WizardListPanelRadioButton._imageCheckedDown = Properties.Resources.choice_radiobutton_checked_down;
            WizardListPanelRadioButton._imageCheckedDisabled = Properties.Resources.choice_radiobutton_checked_disabled;
            WizardListPanelRadioButton._imageNotChecked = Properties.Resources.choice_radiobutton_notchecked;
            WizardListPanelRadioButton._imageNotCheckedOver = Properties.Resources.choice_radiobutton_notchecked_over;
            WizardListPanelRadioButton._imageNotCheckedDown = Properties.Resources.choice_radiobutton_notchecked_down;
            WizardListPanelRadioButton._imageNotCheckedDisabled = Properties.Resources.choice_radiobutton_notchecked_disabled;
            // The checked image's size sets the picture box size and, together with the graphic
            // gap, the width taken from the text.
            Initialize(paddingX,
                       widthMax,
                       heightMin,
                       name,
                       text,
                       description,
                       WizardListPanelRadioButton._imageChecked.Size,
                       null);
        }

        //
        // ---------------------------------------------------------------------
        //      protected methods
        // ---------------------------------------------------------------------
        //

        protected override Image GetGraphic(bool mouseDown, bool mouseOver)
        {
            // Precedence is disabled, then pressed, then hovered, then plain, and Checked then
            // chooses the checked or unchecked version. An enabled, unchecked, hovered entry that
            // is not pressed shows _imageNotCheckedOver.
            if (Enabled == false)
            {
                if (Checked == false)
                    return WizardListPanelRadioButton._imageNotCheckedDisabled;
                else
                    return WizardListPanelRadioButton._imageCheckedDisabled;
            }
            else if (mouseDown == true)
            {
                if (Checked == false)
                    return WizardListPanelRadioButton._imageNotCheckedDown;
                else
                    return WizardListPanelRadioButton._imageCheckedDown;
            }
            else if (mouseOver == true)
            {
                if (Checked == false)
                    return WizardListPanelRadioButton._imageNotCheckedOver;
                else
                    return WizardListPanelRadioButton._imageCheckedOver;
            }
            else
            {
                if (Checked == false)
                    return WizardListPanelRadioButton._imageNotChecked;
                else
                    return WizardListPanelRadioButton._imageChecked;
            }
        }
    }
}
