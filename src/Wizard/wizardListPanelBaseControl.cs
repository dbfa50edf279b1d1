/*
 * A selectable list entry built on a TableLayoutPanel, with an optional picture box in column 0,
 * the main text in column 1 and an optional description beneath it. Subclasses prepare their
 * images and call Initialize from their constructors; the graphic size given there decides whether
 * the picture box exists. Child clicks, and child mouse events when there is a graphic, are
 * forwarded to this panel's own overrides. These track checked, pressed and hover state and call
 * SyncGraphic, which asks the subclass's GetGraphic for the picture to show.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardListPanelBaseControl
        : TableLayoutPanel, IDriverRtl
    {
        /// <summary>
        /// The main text label. Its cursor override is re-applied after each mouse event, so the
        /// control's own cursor shows instead of the hand LinkLabel uses over links. Keyboard
        /// activation is turned into Click, which reaches the panel through the handler that
        /// Initialize attaches.
        /// </summary>
        private class LinkLabelEx
            : LinkLabel
        {
            public LinkLabelEx()
                : base()
            {
                this.OverrideCursor = Cursor;
            }

            protected override void OnMouseEnter(EventArgs e)
            {
                base.OnMouseEnter(e);

                this.OverrideCursor = Cursor;
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);

                this.OverrideCursor = Cursor;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);

                this.OverrideCursor = Cursor;
            }

            protected override bool ProcessMnemonic(char charCode)
            {
                // A mnemonic that the base label accepts also raises Click, so the access key acts
                // on the entry like a mouse click.
                if (base.ProcessMnemonic(charCode)) {
                    this.OnClick(new EventArgs());
                    return true;
                }
                return false;
            }

            protected override void OnKeyUp(KeyEventArgs e)
            {
                Keys key = e.KeyCode;
                // Enter and Space are marked handled and raise Click, so the focused text behaves
                // like a button.
                if (key == Keys.Return || key == Keys.Space) {
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    this.OnClick(new EventArgs());
                }
                base.OnKeyUp(e);
            }
        }

        // RTL
        private bool m_blRtl;
        public bool IsRtl
        {
            get
            {
                return m_blRtl;
            }

            set
            {
                // The children are passed to RtlHelper.FlipControls only when the value changes,
                // so setting the same value again does nothing.
                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    RtlHelper.FlipControls(this.Controls, true);
                }
            }
        }
        // RTL
        private PictureBox _buttonGraphic = null;
        private LinkLabelEx _buttonText = null;
        private Label _buttonDesc = null;
        private WizardData.ControlItem _controlItem;
        /// <summary>
        /// Backs Checked; for a three-state entry it is the only state a click changes.
        /// </summary>
        private bool _checked = false;
        private bool _threeState = false;
        /// <summary>
        /// Starts as Indeterminate in both modes, so a two-state entry reports Indeterminate until
        /// Checked or CheckState is first changed.
        /// </summary>
        private System.Windows.Forms.CheckState _checkState = System.Windows.Forms.CheckState.Indeterminate;
        /// <summary>
        /// Pressed and hover flags passed to GetGraphic; the mouse overrides change them only on
        /// real transitions.
        /// </summary>
        private bool _down = false;
        private bool _hover = false;
        /// <summary>
        /// Size.Empty means the entry has no graphic; Initialize and NonTextWidth both test for it.
        /// </summary>
        private Size _sizeGraphic = Size.Empty;
        /// <summary>
        /// Backs the Enabled property below, which hides the Control property of that name. Only
        /// the children's Control.Enabled is changed; the panel's own is left alone.
        /// </summary>
        private bool _enabled = true;

        //
        // ---------------------------------------------------------------------
        //      ctor
        // ---------------------------------------------------------------------
        //

        public WizardListPanelBaseControl(WizardData.ControlItem controlItem = WizardData.ControlItem.Choice,
            bool threeState = false)
            : base()
        {
            _controlItem = controlItem;
            _threeState = threeState;
        }

        //
        // ---------------------------------------------------------------------
        //      public properties
        // ---------------------------------------------------------------------
        //

        public bool Checked
        {
            get
            {
                return this._checked;
            }
            set
            {
                if (this._checked != value)
                {
                    // CheckState is updated before _checked, so the final SyncGraphic, run after
                    // _checked changes, is the one that lets GetGraphic see the new Checked value.
                    CheckState = (value == true ? CheckState.Checked : CheckState.Unchecked);
                    this._checked = value;
                    this.SyncGraphic();
                }
            }
        }
        public System.Windows.Forms.CheckState CheckState
        {
            get
            {
                return this._checkState;
            }
            set
            {
                // A two-state entry ignores Indeterminate. Setting CheckState never touches
                // _checked, so Checked and CheckState can differ when CheckState is set directly.
                if (_threeState == false && value == System.Windows.Forms.CheckState.Indeterminate)
                {
                    return;
                }
                else if (this._checkState != value)
                {
                    this._checkState = value;
                    this.SyncGraphic();
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return this._enabled;
            }
            set
            {
                if (this._enabled != value)
                {
                    this._enabled = value;
                    // The children are null before Initialize, and the description label exists
                    // only when a description was given.
                    if (this._buttonGraphic != null)
                        this._buttonGraphic.Enabled = value;
                    if (this._buttonText != null)
                        this._buttonText.Enabled = value;
                    if (this._buttonDesc != null)
                        this._buttonDesc.Enabled = value;
                    this.SyncGraphic();
                }
            }
        }

        public override string Text
        {
            get
            {
                // Returns empty and ignores sets until Initialize has created the text label.
                if (this._buttonText != null)
                    return this._buttonText.Text;
                else
                    return "";
            }
            set
            {
                if (this._buttonText != null)
                    this._buttonText.Text = value;
            }
        }

        //
        // ---------------------------------------------------------------------
        //      protected methods
        // ---------------------------------------------------------------------
        //

        protected virtual Image GetGraphic(bool mouseDown, bool mouseHover)
        {
            // The base has no graphic. Subclasses return the picture for the current state from
            // Enabled, Checked or CheckState and the two mouse flags, and SyncGraphic shows
            // whatever they return, null included.
            return null;
        }

        /// <summary>
        /// Each call adds new children, styles and a SizeChanged handler, so subclasses call it
        /// once from their constructors, after their images are ready, because SyncGraphic calls
        /// GetGraphic while the picture box is built. widthMax is the whole entry width; the text
        /// gets what remains after the graphic and its gap.
        /// </summary>
        protected void Initialize(int paddingX,
                                  int widthMax,
                                  int heightMin,
                                  string name,
                                  string text,
                                  string description,
                                  Size sizeGraphic,
                                  Cursor cursor = null)
        {
            this._sizeGraphic = sizeGraphic;
            // NonTextWidth reads _sizeGraphic, so the size is stored first. With widthMax 300, a
            // 16-pixel graphic and an 8-pixel gap, the text gets 276.
            int widthText = widthMax - NonTextWidth();
            bool hasGraphic = sizeGraphic != Size.Empty;
            SuspendLayout();
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Location = new Point(0, 0);
            Margin = new Padding(0, 0, 0, 0);
            MinimumSize = new Size(0, heightMin);
            Name = name;
            Padding = new Padding(paddingX, 0, 0, 0);
            SizeChanged += control_SizeChanged;
            TabIndex = 0;
            TabStop = true;
            ColumnCount = 2;
            ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // A second auto-size row is added only when there is a description to put in it.
            if (string.IsNullOrEmpty(description))
            {
                RowCount = 1;
                RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            else
            {
                RowCount = 2;
                RowStyles.Add(new RowStyle(SizeType.AutoSize));
                RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            if (hasGraphic)
            {
                this._buttonGraphic = new PictureBox();
                this._buttonGraphic.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                this._buttonGraphic.Click += internalControl_Click;
                if (cursor != null)
                    this._buttonGraphic.Cursor = cursor;
                this._buttonGraphic.Location = new Point(0, 0);
                // The right margin is the same graphic gap that NonTextWidth subtracts, so the
                // text width and the laid-out space agree.
                this._buttonGraphic.Margin = new Padding(0, 0, WizardData.GetGraphicGap(this._controlItem), 0);
                // Mouse events from the graphic, and from the labels below, are forwarded only
                // when there is a graphic. A text-only entry therefore tracks hover and press only
                // on the panel's own surface.
                this._buttonGraphic.MouseDown += internalControl_MouseDown;
                this._buttonGraphic.MouseEnter += internalControl_MouseEnter;
                this._buttonGraphic.MouseLeave += internalControl_MouseLeave;
                this._buttonGraphic.MouseUp += internalControl_MouseUp;
                this._buttonGraphic.Name = name + "_graphic";
                this._buttonGraphic.Padding = new Padding(0);
                this._buttonGraphic.Size = sizeGraphic;
                this._buttonGraphic.SizeMode = PictureBoxSizeMode.Normal;
                this._buttonGraphic.TabIndex = 0;
                SyncGraphic();
                Controls.Add(this._buttonGraphic);
                SetRow(this._buttonGraphic, 0);
                SetColumn(this._buttonGraphic, 0);
            }
            this._buttonText = new LinkLabelEx();
            this._buttonText.AutoSize = true;
            this._buttonText.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            // All link colors equal the item's fore color and underlining is off, so the text
            // looks like a plain label.
            this._buttonText.ActiveLinkColor = WizardData.GetForeColor(this._controlItem);
            this._buttonText.ForeColor = WizardData.GetForeColor(this._controlItem);
            this._buttonText.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this._buttonText.LinkColor = WizardData.GetForeColor(this._controlItem);
            this._buttonText.VisitedLinkColor = WizardData.GetForeColor(this._controlItem);
            this._buttonText.Click += internalControl_Click;
            this._buttonText.Cursor = (cursor == null ? Cursors.Default : cursor);
            WizardData.SetFont(this._buttonText, this._controlItem);
            this._buttonText.Location = new Point(0, 0);
            this._buttonText.LinkArea = new LinkArea(0, text.Length);
            this._buttonText.Margin = new Padding(0, 0, 0, 0);
            // Equal minimum and maximum widths fix the label at the text width, so long text wraps
            // and the label grows in height.
            this._buttonText.MaximumSize = this._buttonText.MinimumSize = new Size(widthText, 0);
            if (hasGraphic)
            {
                this._buttonText.MouseDown += internalControl_MouseDown;
                this._buttonText.MouseEnter += internalControl_MouseEnter;
                this._buttonText.MouseLeave += internalControl_MouseLeave;
                this._buttonText.MouseUp += internalControl_MouseUp;
            }
            this._buttonText.Name = name + "_text";
            // Painting is routed through internalControl_Paint, so a disabled entry can draw its
            // text in the disabled color.
            this._buttonText.Paint += internalControl_Paint;
            this._buttonText.TabIndex = 1;
            this._buttonText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._buttonText.Text = text;
            this._buttonText.UseMnemonic = true;
            Controls.Add(this._buttonText);
            SetRow(this._buttonText, 0);
            SetColumn(this._buttonText, 1);
            if (string.IsNullOrEmpty(description) == false)
            {
                _buttonDesc = new Label();
                _buttonDesc.AutoSize = true;
                _buttonDesc.Click += internalControl_Click;
                if (cursor != null)
                    _buttonDesc.Cursor = cursor;
                _buttonDesc.Enabled = true;
                // The description uses the Description item's font and color, whatever the entry's
                // own item is.
                WizardData.SetFont(_buttonDesc, WizardData.ControlItem.Description);
                _buttonDesc.ForeColor = WizardData.GetForeColor(WizardData.ControlItem.Description);
                _buttonDesc.Location = new Point(0, 0);
                _buttonDesc.TextAlign = System.Drawing.ContentAlignment.TopLeft;
                _buttonDesc.Margin = new Padding(paddingX, 4, 0, 0);
                _buttonDesc.MaximumSize = _buttonDesc.MinimumSize = new Size(widthText, 0);
                if (hasGraphic)
                {
                    _buttonDesc.MouseDown += internalControl_MouseDown;
                    _buttonDesc.MouseEnter += internalControl_MouseEnter;
                    _buttonDesc.MouseLeave += internalControl_MouseLeave;
                    _buttonDesc.MouseUp += internalControl_MouseUp;
                }
                _buttonDesc.Name = name + "_desc";
                _buttonDesc.Padding = new Padding(0);
                _buttonDesc.Paint += internalControl_Paint;
                _buttonDesc.TabIndex = 2;
                _buttonDesc.Text = description;
                _buttonDesc.UseMnemonic = true;
                Controls.Add(this._buttonDesc);
                SetRow(this._buttonDesc, 1);
                SetColumn(this._buttonDesc, 1);
            }
            // Performs the layout postponed by SuspendLayout, once all children are in place.
            ResumeLayout(true);
        }

        //
        // ---------------------------------------------------------------------
        //      protected methods
        // ---------------------------------------------------------------------
        //

        protected override void OnClick(EventArgs e)
        {
            // Uses the hidden Enabled flag, so a disabled entry ignores clicks. A two-state entry
            // goes through Checked, so its state and graphic follow; a three-state entry shows the
            // state that its owner sets, and only its flag flips.
            if (Enabled == false)
                return;
            if (_threeState == false)
                this.Checked = !this._checked;
            else
                this._checked = !this._checked;
            base.OnClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Each flag changes and the graphic is re-synced only on a real transition, so events
            // repeated from several children do not redraw again.
            if (this._down == false)
            {
                this._down = true;
                this.SyncGraphic();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (this._down == true)
            {
                this._down = false;
                this.SyncGraphic();
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            if (this._hover == false)
            {
                this._hover = true;
                this.SyncGraphic();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (this._hover == true)
            {
                this._hover = false;
                this.SyncGraphic();
            }
        }

        //
        // ---------------------------------------------------------------------
        //      private methods
        // ---------------------------------------------------------------------
        //

        private int NonTextWidth()
        {
            // The width taken by the graphic and its gap, or 0 with no graphic; a 16-pixel graphic
            // with an 8-pixel gap gives 24.
            if (this._sizeGraphic != Size.Empty)
                return this._sizeGraphic.Width + WizardData.GetGraphicGap(this._controlItem);
            else
                return 0;
        }

        private void SyncGraphic()
        {
            // There is nothing to update when the entry was built without a graphic.
            if (this._buttonGraphic == null)
                return;
            this._buttonGraphic.Image = GetGraphic(this._down, this._hover);
        }

        private void control_SizeChanged(object sender, EventArgs e)
        {
            // Padding.Horizontal is just paddingX when Initialize's left-only padding is in place.
            // A 320-pixel entry with paddingX 20 and a 24-pixel graphic and gap leaves 276 for the
            // text.
            int widthText = this.Width - Padding.Horizontal - NonTextWidth();
            if (ColumnStyles[1] != null)
                ColumnStyles[1].Width = widthText;
            if (this._buttonText != null)
                this._buttonText.MaximumSize = this._buttonText.MinimumSize = new Size(widthText, 0);
            if (this._buttonDesc != null)
                this._buttonDesc.MaximumSize = this._buttonDesc.MinimumSize = new Size(widthText, 0);
        }

        private void internalControl_Click(object sender, EventArgs e)
        {
            // The forwarders route child events into the panel's own overrides, so state and
            // picture behave the same whichever child is used.
            this.OnClick(e);
        }

        private void internalControl_MouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        private void internalControl_MouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        private void internalControl_MouseLeave(object sender, EventArgs e)
        {
            this.OnMouseLeave(e);
        }

        private void internalControl_MouseEnter(object sender, EventArgs e)
        {
            this.OnMouseEnter(e);
        }

        private void internalControl_Paint(object sender, PaintEventArgs e)
        {
            // An enabled entry passes the child's paint arguments to the panel's base OnPaint. A
            // disabled one paints the background and draws the child's text in the disabled color.
            if (Enabled == true)
            {
                base.OnPaint(e);
            }
            else
            {
                // The description takes its disabled color from the Description item, and the main
                // text from the entry's own item.
                WizardData.ControlItem controlItem = (sender == this._buttonDesc ? WizardData.ControlItem.Description : this._controlItem);
                base.OnPaintBackground(e);
                WizardData.DrawDisabledText(sender as Control, e, WizardData.GetForeColorDisabled(controlItem));
            }
        }
    }
}
