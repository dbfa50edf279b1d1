/*
 * A step entry built with the Sections control item in three-state mode and with no description.
 * Its picture shows progress through CheckState rather than mouse state.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardListPanelStep
        : WizardListPanelBaseControl
    {
        /// <summary>
        /// Four images shared by all steps, reassigned by every constructor before Initialize reads
        /// _imageCompleted's size.
        /// </summary>
        private static Image _imageNotStarted;
        private static Image _imageInProgress;
        private static Image _imageCompleted;
        private static Image _imageDisabled;

        //
        // ---------------------------------------------------------------------
        //      ctor
        // ---------------------------------------------------------------------
        //

        public WizardListPanelStep(int paddingX,
                                   int widthMax,
                                   int heightMin,
                                   string name,
                                   string text)
            : base(WizardData.ControlItem.Sections, true)
        {
            WizardListPanelStep._imageNotStarted = Properties.Resources.choice_section_notstarted;
            WizardListPanelStep._imageInProgress = Properties.Resources.choice_section_inprogress;
            WizardListPanelStep._imageCompleted = Properties.Resources.choice_section_completed;
            WizardListPanelStep._imageDisabled = Properties.Resources.choice_section_disabled;
            Initialize(paddingX,
                       widthMax,
                       heightMin,
                       name,
                       text,
                       null,
                       _imageCompleted.Size,
                       null);
        }

        //
        // ---------------------------------------------------------------------
        //      protected methods
        // ---------------------------------------------------------------------
        //

        protected override Image GetGraphic(bool mouseDown, bool mouseOver)
        {
            // The mouse flags are ignored: disabled wins, then Indeterminate shows in progress,
            // Checked shows completed, and Unchecked shows not started. The base starts at
            // Indeterminate, so a new step shows the in-progress picture until its owner sets
            // CheckState. A click in three-state mode only flips the hidden flag, so the picture
            // changes only through CheckState or Enabled.
            if (Enabled == false)
            {
                return WizardListPanelStep._imageDisabled;
            }
            else if (CheckState == CheckState.Indeterminate)
            {
                return WizardListPanelStep._imageInProgress;
            }
            else if (CheckState == CheckState.Checked)
            {
                return WizardListPanelStep._imageCompleted;
            }
            else
            {
                return WizardListPanelStep._imageNotStarted;
            }
        }
    }
}
