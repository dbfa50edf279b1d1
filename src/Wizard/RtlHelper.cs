using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// Mirrors controls and images for right-to-left languages.
    /// </summary>
    public static class RtlHelper
    {
        public static bool IsRtl()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }

        /// <summary>
        /// Moves each control to the mirrored place in its parent (one docked left or right to the
        /// other side), and its children too where recursive.
        /// </summary>
        public static void FlipControls(Control.ControlCollection controls, bool recursive)
        {
            foreach (Control control in controls)
            {
                if (control.Dock == DockStyle.Left || control.Dock == DockStyle.Right)
                    control.Dock = control.Dock == DockStyle.Left ? DockStyle.Right : DockStyle.Left;
                else if (control.Parent != null)
                    control.Left = control.Parent.ClientSize.Width - control.Right;
                if (recursive)
                    FlipControls(control.Controls, true);
            }
        }

        public static void FlipImages(List<Image> images)
        {
            if (images == null)
                return;
            foreach (Image image in images)
                image.RotateFlip(RotateFlipType.RotateNoneFlipX);
        }
    }
}
