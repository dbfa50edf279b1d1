/*
 * A text-only entry. Initialize gets Size.Empty, so there is no picture box, and the children
 * forward clicks but not mouse movement. With showHand the hand cursor is used over the text and
 * description; otherwise the text uses the default cursor.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardListPanelText
        : WizardListPanelBaseControl
    {
        //
        // ---------------------------------------------------------------------
        //      ctor
        // ---------------------------------------------------------------------
        //

        public WizardListPanelText(int paddingX,
                                   int widthMax,
                                   int heightMin,
                                   string name,
                                   string text,
                                   string description,
                                   bool showHand)
            : base(WizardData.ControlItem.Choice, false)
        {
            Initialize(paddingX,
                       widthMax,
                       heightMin,
                       name,
                       text,
                       description,
                       Size.Empty,
                       (showHand == true ? Cursors.Hand : null));
        }
    }
}
