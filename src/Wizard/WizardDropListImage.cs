using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using System.Diagnostics.CodeAnalysis;


namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// Create a combo box that has an image in each item in the list
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    [ComVisible(true)]
    public class WizardDropListImage : ComboBox,IDriverRtl
    {
        private List<Image> m_listImages;
        private int m_iMaxHeight;
        private int m_iMaxItems;
        private bool m_blDoRtl;
        private string m_strNoSelection;
        private bool m_blRtl;

        /// <summary>
        /// The inset in pixels on each side, and above and below, each picture inside its entry.
        /// </summary>
        private const int m_iBorderSides = 2;
        private const int m_iBorderTopBot = 2;

        /// <summary>
        /// RTL
        /// </summary>
        public bool IsRtl
        {
            get
            {
                return m_blRtl;
            }
            set
            {
                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    // Mirroring happens only on a real change of direction, so setting the same
                    // value twice does not flip the pictures back.
                    if (KdsDoRtl)
                    {
                        RtlHelper.FlipImages(m_listImages);
                    }
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WizardDropListImage() : base()
        {
            m_listImages = new List<Image>();

            // OwnerDrawVariable makes the base class raise MeasureItem and DrawItem, where each
            // entry is sized and painted from its picture.
            DrawMode = DrawMode.OwnerDrawVariable;
        }

        /// <summary>
        /// Draw an item in the drop down
        /// </summary>
        /// <param name="e">DrawItemEventArgs</param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);

            if ((e == null) || (KdsImages == null))
            {
                return;
            }

            // Items and KdsImages can drift apart, for example when entries are added straight to
            // Items. An index past the list is logged and left blank instead of throwing.
            if (e.Index >= this.KdsImages.Count)
            {
                OsLog.WriteMessage("Trying to display image that doesn't exist, index: " + e.Index + ", count: " + this.KdsImages.Count, 0);
                return;
            }

            // A negative index means no entry is chosen. The hint text is drawn only in the closed
            // box and only when there are pictures to choose from.
            if (e.Index < 0)
            {
                if (!DroppedDown)
                {
                    if (!string.IsNullOrEmpty(KdsNoSelectionText) &&
                        (KdsImages != null) && (KdsImages.Count > 0))
                    {
                        StringFormat oStrFmt = new StringFormat();
                        oStrFmt.LineAlignment = StringAlignment.Center;
                        using (SolidBrush brush = new SolidBrush(BackColor))
                        {
                            e.Graphics.FillRectangle(brush, e.Bounds);
                        }
                        // The hint is drawn with the parent's font and centred vertically so it
                        // matches the other wizard text.
                        e.Graphics.DrawString(KdsNoSelectionText, Parent.Font,
                            SystemBrushes.GrayText, e.Bounds,
                            oStrFmt);
                        oStrFmt.Dispose();
                    }
                }
                return;
            }

            // Draw our image down and center
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
            }
            else
            {
                using (SolidBrush brush = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
            }

            Image item = KdsImages[e.Index];
            // The width is clipped to the entry less the left inset, so a wide picture is cut on
            // the right and never spills out.
            int iWidth = ((e.Bounds.Width - m_iBorderSides) > item.Width ? item.Width : e.Bounds.Width - m_iBorderSides);
            // For a 30 pixel picture in a 40 pixel entry the offset is 5. A picture taller than
            // its entry starts at the top and is clipped to the entry height.
            int iOffset = (e.Bounds.Height - item.Height) / 2; // center
            int iHeight = item.Height;
            if (iOffset < 0)
            {
                iOffset = 0;
                iHeight = e.Bounds.Height;
            }
            e.Graphics.DrawImageUnscaledAndClipped(item, new Rectangle(e.Bounds.Left + m_iBorderSides, e.Bounds.Top + iOffset,
                iWidth, iHeight));

        }

        /// <summary>
        /// Measure an item before it is drawn
        /// </summary>
        /// <param name="e">MeasureItemEventArgs</param>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);

            if ((e != null) && (e.Index >= 0) && (KdsImages != null) &&
                (e.Index < KdsImages.Count))
            {
                // The padding matches the padding used in SetImages, so measured entries and the
                // dropdown height agree.
                e.ItemWidth = KdsImages[e.Index].Width + (m_iBorderSides * 2);
                e.ItemHeight = KdsImages[e.Index].Height + (m_iBorderTopBot * 2);
            }
        }

        /// <summary>
        /// Set the item images and dropdown size
        /// </summary>
        private void SetImages()
        {
            // Items are cleared before the null check, so assigning null or an empty list leaves
            // an empty dropdown.
            Items.Clear();

            if ((null == m_listImages) || (m_listImages.Count == 0))
            {
                return;
            }

            // Pictures are mirrored here when a list is assigned while already right-to-left. The
            // IsRtl setter only mirrors the list held at the moment it flips.
            if (IsRtl && KdsDoRtl)
            {
                RtlHelper.FlipImages(m_listImages);
            }

            int iHeightDropdown = 0;
            int iMaxImageHeight = 0;
            for (int iIndex = 0; iIndex < m_listImages.Count; iIndex++)
            {
                // remember we are owner draw so we really don't care about the actual items added
                Items.Add(new object());

                // Make sure that ItemHeight is right
                if (m_listImages[iIndex].Height + (m_iBorderTopBot * 2) > iMaxImageHeight)
                {
                    iMaxImageHeight = m_listImages[iIndex].Height + (m_iBorderTopBot * 2);
                }
            }
            // Every entry gets the height of the tallest padded picture, so the list height is
            // always a whole number of entries.
            ItemHeight = iMaxImageHeight;

            if (KdsDropdownMaxItems > 0)
            { 
                // The item cap only shortens the list. With 5 images 40 pixels tall after padding
                // and a cap of 3, the list is 3 * 40 = 120 plus the borders.
                iHeightDropdown = iMaxImageHeight *
                    ((m_listImages.Count < KdsDropdownMaxItems) ? m_listImages.Count : KdsDropdownMaxItems);
            }
            else
            {
                iHeightDropdown = iMaxImageHeight * m_listImages.Count;
            }

            // The top and bottom border of the list is added before the height cap, so
            // KdsDropdownMaxHeight limits the whole open list including its border.
            iHeightDropdown += SystemInformation.BorderSize.Height * 2;
            if ((KdsDropdownMaxHeight > 0) && (iHeightDropdown > KdsDropdownMaxHeight))
            {
                iHeightDropdown = KdsDropdownMaxHeight;
            }
            DropDownHeight = iHeightDropdown;

            // the following line must be last as changing DropDownHeight will set MaxDropDownItems to 0
            MaxDropDownItems = m_listImages.Count;
        }

        /// <summary>
        /// The list of Image items (required)
        /// </summary>
        [Category("Driver"), Description("The list of Image items for the dropdown")]
        public List<Image> KdsImages
        {
            get
            {
                return m_listImages;
            }
            set
            {
                m_listImages = value;
                SetImages();
            }
        }

        /// <summary>
        /// The overall maximum height for the dropdown
        /// 
        /// If this is less than the height required to
        /// display everything then a usable part of the box
        /// will cover the control. But if sized exactly to the
        /// maximum height for the list then we can scroll thru
        /// everything perfectly.
        /// 
        /// Default is 0, unlimited
        /// </summary>
        [Category("Driver"), Description("The overall maximum height for the dropdown. 0 means no limit.")]
        public int KdsDropdownMaxHeight
        {
            get
            {
                return m_iMaxHeight;
            }
            set
            {
                m_iMaxHeight = value;
            }
        }

        /// <summary>
        /// The maximum # of items to show. This overrides KdsDropdownMaxHeight if its value is
        /// less than having KdsDropdownMaxHeight show the same # of items.
        /// if 0 then no limit
        /// </summary>
        [Category("Driver"), Description("The maximum # of items for the dropdown. 0 means no limit")]
        public int KdsDropdownMaxItems
        {
            get
            {
                return m_iMaxItems;
            }
            set
            {
                m_iMaxItems = value;
            }
        }

        /// <summary>
        /// Do we want to flip the images when RTL is set?
        /// </summary>
        [Category("Driver"), Description("Do we flip image when RTL?")]
        public bool KdsDoRtl
        {
            get
            {
                return m_blDoRtl;
            }
            set
            {
                m_blDoRtl = value;
            }
        }

        /// <summary>
        /// Caption to display in place of a selection if there is no selected item
        /// </summary>
        [Category("Driver"), Description("Text to show when there is no selection.")]
        public string KdsNoSelectionText
        {
            get
            {
                return m_strNoSelection;
            }
            set
            {
                m_strNoSelection = value;
            }
        }
    }
}
