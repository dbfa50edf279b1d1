/*
 * Renders a block of text into an existing bitmap, taking font, colors and offsets from its
 * properties and falling back to the wizard's default control item for whatever is unset. A caller
 * fills the properties, which the constructor and Init reset, calls Draw with a bitmap, and can
 * then read DrawnSize for the measured extent of the text. The alignment is turned into
 * TextRenderer format flags once per call, so measuring and drawing lay the text out the same way.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardDrawText
    {
        public enum WizardXmlType
        {
            ImageOnly,
            ImageNumAndLabel,
            Model,
            PathAndInstall,
            Normal
        }

        public WizardDrawText()
        {
            this.Init();
        }

        /// <summary>
        /// Resets every property to its empty state; the constructor calls it, and a caller can
        /// call it again to reuse one instance for another block of text.
        /// </summary>
        public void Init()
        {
            this.Text = "";
            this.FontSize = 0.0f;
            this.ForeColor = null;
            this.BackColor = null;
            this.OffsetLeft = 0;
            this.OffsetRight = 0;
            this.OffsetTop = 0;
            this.OffsetBottom = 0;
            this.Alignment = ContentAlignment.TopLeft;
            this.DrawnSize = new Size();
        }

        /// <summary>
        /// The back color comes first from the argument, then from BackColor, then from the default
        /// item. When fill is true the whole bitmap, not just the offset rectangle, is painted with
        /// it before the text. Empty Text returns at once and leaves DrawnSize at its last value.
        /// </summary>
        public void Draw(Bitmap bitmap, Color? backColor = null, bool fill = false)
        {
            if (string.IsNullOrEmpty(this.Text))
                return;
            // A font lookup that returns null for this size falls back to the default control
            // item's font.
            Font font = WizardData.GetFont(this.FontSize);
            if (font == null)
                font = WizardData.GetFont(WizardData.ControlItem.Default);
            Color? foreColor = this.ForeColor;
            if (foreColor == null)
                foreColor = WizardData.GetForeColor(WizardData.ControlItem.Default);
            if (backColor == null)
            {
                backColor = this.BackColor;
                if (backColor == null)
                    backColor = WizardData.GetBackColor(WizardData.ControlItem.Default);
            }
            int left = this.OffsetLeft;
            int right = this.OffsetRight;
            int top = this.OffsetTop;
            int bottom = this.OffsetBottom;
            // Offsets that would leave no room are dropped as a pair: on a 100-pixel bitmap, left
            // 60 and right 50 make 110, so both become 0, while left 10 and right 20 give a
            // rectangle at x 10 that is 70 wide.
            if (left + right >= bitmap.Width)
            {
                // just ignore, invalid
                left = 0;
                right = 0;
            }
            if (top + bottom >= bitmap.Height)
            {
                // just ignore, invalid
                top = 0;
                bottom = 0;
            }
            Rectangle newRect = new Rectangle(left, top, bitmap.Width - left - right, bitmap.Height - top - bottom);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                if (fill == true && backColor != null)
                {
                    // fill area with back color
                    using (SolidBrush backBrush = new SolidBrush((Color)backColor))
                    {
                        graphics.FillRectangle(backBrush, 0, 0, bitmap.Width, bitmap.Height);
                    }
                }
                Size size = new Size(newRect.Width, newRect.Height);
                // Measured with the rectangle's size and the same flags used for drawing, so
                // DrawnSize matches what is drawn below.
                this.DrawnSize = TextRenderer.MeasureText(graphics, this.Text, font, size, this.ContentAlignmentToTextFormat(this.Alignment));
                TextRenderer.DrawText(graphics, this.Text, font, newRect, (Color)foreColor, (Color)backColor, this.ContentAlignmentToTextFormat(this.Alignment));
                graphics.Flush();
            }
        }

        public string Text { get; set; }
        public float FontSize { get; set; }
        public Color? ForeColor { get; set; }
        public Color? BackColor { get; set; }
        public int OffsetLeft { get; set; }
        public int OffsetRight { get; set; }
        public int OffsetTop { get; set; }
        public int OffsetBottom { get; set; }
        public ContentAlignment Alignment { get; set; }
        public Size DrawnSize { get; set; }

        /// <summary>
        /// Maps the nine ContentAlignment values to TextFormatFlags. TopLeft and any other value
        /// map to Default, which is top-left. None of the results includes WordBreak, so text is
        /// not wrapped to the rectangle width.
        /// </summary>
        private TextFormatFlags ContentAlignmentToTextFormat(ContentAlignment alignment)
        {
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    return TextFormatFlags.Default;
                case ContentAlignment.TopCenter:
                    return TextFormatFlags.HorizontalCenter;
                case ContentAlignment.TopRight:
                    return TextFormatFlags.Right;
                case ContentAlignment.MiddleLeft:
                    return TextFormatFlags.VerticalCenter;
                case ContentAlignment.MiddleCenter:
                    return TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                case ContentAlignment.MiddleRight:
                    return TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                case ContentAlignment.BottomLeft:
                    return TextFormatFlags.Bottom;
                case ContentAlignment.BottomCenter:
                    return TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                case ContentAlignment.BottomRight:
                    return TextFormatFlags.Bottom | TextFormatFlags.Right;
                default:
                    return TextFormatFlags.Default;
            }
        }
    }
}
