/*
 * Shows a single LFrame in a panel and lets the user pan, zoom and step through its points, with
 * every input forwarded to an LFrameView renderer that holds the view state. Mouse presses, moves,
 * releases and wheel notches go to the renderer, and so do the checkbox toggles, the previous and
 * next buttons and the point slider. After each one the control redraws through
 * UpdateFrameDisplay, which paints the frame, moves the slider to the selected point and refreshes
 * the info label. The renderer's bitmap is sized from the display panel on Load and again on every
 * Resize. A drag flag is set on mouse down and cleared on mouse up, and it decides whether moves
 * in between are forwarded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using ValneVio.GUIUtils;

namespace ValneVio.Laser.LaserDebug
{
    // Frame viewer with zooming and panning
    public class LFrameViewerUC : UserControl
    {
        /// <summary>
        /// True from a mouse down that the renderer accepted as a drag until the next mouse up.
        /// </summary>
        bool _scrollingFramePapers = false;
        //===============================
        LFrameView _engine = new LFrameView();

        private System.ComponentModel.IContainer components = null;
        private Panel _panelBottom;
        private Panel _displayPanel;
        private CheckBox _checkBoxPoints;
        private Label _labelInfo;
        private CheckBox _checkBoxMultipliers;
        private Button _buttonPointN;
        private Button _buttonPointP;
        private ValueScrollbar _vscrollPointSel;

        //===============================
        // constructor
        public LFrameViewerUC()
        {
            InitializeComponent();
            // The checkboxes start from the renderer's current display flags, so what they show
            // matches what is drawn.
            _checkBoxPoints.Checked = _engine.DisplayProps.drawPoints;
            _checkBoxMultipliers.Checked = _engine.DisplayProps.drawMultipliers;
        }

        public LFrame Frame
        {
            // All frame, selection and view state lives in the renderer; this control only
            // forwards input and redraws.
            get { return _engine.Frame; }
            set
            {
                _engine.Frame = value;
                UpdateFrameDisplay();
                UpdateInfoLabel();
            }
        }

        //==============================
        private void LFrameViewerUC_Load(object sender, EventArgs e)
        {
            // Sizing the bitmap to the panel here and again in Resize keeps the renderer's output
            // the same size as the area it is drawn on.
            _engine.SetBitmapSize(_displayPanel.Width, _displayPanel.Height);
        }

        private void _displayPanel_Resize(object sender, EventArgs e)
        {
            _engine.SetBitmapSize(_displayPanel.Width, _displayPanel.Height);
            UpdateFrameDisplay();
        }

        private void _displayPanel_MouseDown(object sender, MouseEventArgs e)
        {
            // The renderer reports whether the press started a drag; moves are forwarded only
            // while it did.
            _scrollingFramePapers = _engine.MouseDown(e);
            UpdateFrameDisplay();
        }

        private void _displayPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_scrollingFramePapers)
            {
                // Without a drag, moving over the panel takes focus so that wheel messages reach
                // this control.
                Focus();
                return;
            }

            _engine.MouseMove(e);
            UpdateFrameDisplay();
        }

        private void _displayPanel_MouseUp(object sender, MouseEventArgs e)
        {
            _engine.MouseUp(e);
            // Cleared after the release is forwarded, so later moves go back to only taking focus.
            _scrollingFramePapers = false;
            UpdateFrameDisplay();
        }

        protected override void WndProc(ref Message m)
        {
            // WM_MOUSEWHEEL is handled here and not passed on to the base handler.
            if (m.Msg == 0x020A)
            {
                // Recuperation du delta de la roulette de la souris
                short wheelDelta = unchecked((short)(((int)m.WParam.ToInt64() >> 16) / 120));
                _engine.MouseWheel(wheelDelta);
                UpdateFrameDisplay();
                return;
            }
            // normal processing
            base.WndProc(ref m);
        }

        private void _checkBoxPoints_CheckedChanged(object sender, EventArgs e)
        {
            _engine.DisplayProps.drawPoints = _checkBoxPoints.Checked;
            UpdateFrameDisplay();
        }

        private void _checkBoxMultipliers_CheckedChanged(object sender, EventArgs e)
        {
            _engine.DisplayProps.drawMultipliers = _checkBoxMultipliers.Checked;
            UpdateFrameDisplay();
        }

        private void _buttonPointP_Click(object sender, EventArgs e)
        {
            _engine.SelectPreviousPoint();
            UpdateFrameDisplay();
        }

        private void _buttonPointN_Click(object sender, EventArgs e)
        {
            _engine.SelectNextPoint();
            UpdateFrameDisplay();
        }

        private void _vscrollPointSel_ValueChanged(object sender, EventArgs e)
        {
            // With no frame there are no points to map the slider onto.
            if (_engine.Frame == null)
                return;
            // Maps the 0 to 100 slider onto a point index, e.g. 50 on 400 points selects 200.
            _engine.SelectedPointIndex = _vscrollPointSel.Value * _engine.Frame.Points.Length / 100;
            // Does not call UpdateFrameDisplay, since that would write the slider value back and
            // re-enter this handler.
            DrawFrame();
            UpdateInfoLabel();
        }


        //==============================
        // drawing
        void UpdateFrameDisplay()
        {
            DrawFrame();

            // A negative index means no point is selected; this check also avoids dividing by the
            // length of a missing frame.
            if (_engine.SelectedPointIndex < 0 || _engine.Frame == null)
                _vscrollPointSel.Value = 0;
            else
                _vscrollPointSel.Value = 100 * _engine.SelectedPointIndex / _engine.Frame.Points.Length;

            UpdateInfoLabel();
        }

        void DrawFrame()
        {
            // Draws straight onto the panel for an immediate refresh; Paint redraws the same view
            // when Windows asks.
            using (Graphics graphics = _displayPanel.CreateGraphics())
            {
                _engine.Paint(graphics);
            }
        }


        //==============================
        private void _displayPanel_Paint(object sender, PaintEventArgs e)
        {
            // Uses the same renderer call as DrawFrame, so a Windows repaint shows the same view.
            _engine.Paint(e.Graphics);
        }

        private void UpdateInfoLabel()
        {
            // The label text comes entirely from the renderer's ToString.
            _labelInfo.Text = _engine.ToString();
        }

        //==============================
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bottom bar docks to the bottom and the display panel fills the rest; the slider's
        /// range of 0 to 100 matches the percentage mapping used for point selection.
        /// </summary>
        private void InitializeComponent()
        {
            this._panelBottom = new System.Windows.Forms.Panel();
            this._buttonPointN = new System.Windows.Forms.Button();
            this._buttonPointP = new System.Windows.Forms.Button();
            this._checkBoxMultipliers = new System.Windows.Forms.CheckBox();
            this._labelInfo = new System.Windows.Forms.Label();
            this._checkBoxPoints = new System.Windows.Forms.CheckBox();
            this._displayPanel = new System.Windows.Forms.Panel();
            this._vscrollPointSel = new ValneVio.GUIUtils.ValueScrollbar();
            this._panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // _panelBottom
            // 
            this._panelBottom.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this._panelBottom.Controls.Add(this._vscrollPointSel);
            this._panelBottom.Controls.Add(this._buttonPointN);
            this._panelBottom.Controls.Add(this._buttonPointP);
            this._panelBottom.Controls.Add(this._checkBoxMultipliers);
            this._panelBottom.Controls.Add(this._labelInfo);
            this._panelBottom.Controls.Add(this._checkBoxPoints);
            this._panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panelBottom.Location = new System.Drawing.Point(0, 398);
            this._panelBottom.Name = "_panelBottom";
            this._panelBottom.Size = new System.Drawing.Size(437, 81);
            this._panelBottom.TabIndex = 0;
            // 
            // _buttonPointN
            // 
            this._buttonPointN.AutoSize = true;
            this._buttonPointN.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._buttonPointN.Location = new System.Drawing.Point(237, 6);
            this._buttonPointN.Name = "_buttonPointN";
            this._buttonPointN.Size = new System.Drawing.Size(23, 23);
            this._buttonPointN.TabIndex = 3;
            this._buttonPointN.Text = ">";
            this._buttonPointN.UseVisualStyleBackColor = true;
            this._buttonPointN.Click += new System.EventHandler(this._buttonPointN_Click);
            // 
            // _buttonPointP
            // 
            this._buttonPointP.AutoSize = true;
            this._buttonPointP.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._buttonPointP.Location = new System.Drawing.Point(208, 6);
            this._buttonPointP.Name = "_buttonPointP";
            this._buttonPointP.Size = new System.Drawing.Size(23, 23);
            this._buttonPointP.TabIndex = 3;
            this._buttonPointP.Text = "<";
            this._buttonPointP.UseVisualStyleBackColor = true;
            this._buttonPointP.Click += new System.EventHandler(this._buttonPointP_Click);
            // 
            // _checkBoxMultipliers
            // 
            this._checkBoxMultipliers.AutoSize = true;
            this._checkBoxMultipliers.Location = new System.Drawing.Point(103, 6);
            this._checkBoxMultipliers.Name = "_checkBoxMultipliers";
            this._checkBoxMultipliers.Size = new System.Drawing.Size(99, 17);
            this._checkBoxMultipliers.TabIndex = 2;
            this._checkBoxMultipliers.Text = "Draw multipliers";
            this._checkBoxMultipliers.UseVisualStyleBackColor = true;
            this._checkBoxMultipliers.CheckedChanged += new System.EventHandler(this._checkBoxMultipliers_CheckedChanged);
            // 
            // _labelInfo
            // 
            this._labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._labelInfo.Location = new System.Drawing.Point(3, 32);
            this._labelInfo.Name = "_labelInfo";
            this._labelInfo.Size = new System.Drawing.Size(431, 17);
            this._labelInfo.TabIndex = 1;
            this._labelInfo.Text = "Info";
            // 
            // _checkBoxPoints
            // 
            this._checkBoxPoints.AutoSize = true;
            this._checkBoxPoints.Location = new System.Drawing.Point(6, 6);
            this._checkBoxPoints.Name = "_checkBoxPoints";
            this._checkBoxPoints.Size = new System.Drawing.Size(91, 17);
            this._checkBoxPoints.TabIndex = 0;
            this._checkBoxPoints.Text = "Draw points";
            this._checkBoxPoints.UseVisualStyleBackColor = true;
            this._checkBoxPoints.CheckedChanged += new System.EventHandler(this._checkBoxPoints_CheckedChanged);
            // 
            // _displayPanel
            // 
            this._displayPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._displayPanel.Location = new System.Drawing.Point(0, 0);
            this._displayPanel.Name = "_displayPanel";
            this._displayPanel.Size = new System.Drawing.Size(437, 398);
            this._displayPanel.TabIndex = 1;
            this._displayPanel.Paint += new System.Windows.Forms.PaintEventHandler(this._displayPanel_Paint);
            this._displayPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this._displayPanel_MouseDown);
            this._displayPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this._displayPanel_MouseMove);
            this._displayPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this._displayPanel_MouseUp);
            this._displayPanel.Resize += new System.EventHandler(this._displayPanel_Resize);
            // 
            // _vscrollPointSel
            // 
            this._vscrollPointSel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._vscrollPointSel.BackColor = System.Drawing.Color.Transparent;
            this._vscrollPointSel.BackgroundColor = System.Drawing.Color.DimGray;
            this._vscrollPointSel.BackgroundText = string.Empty;
            this._vscrollPointSel.BackgroundTextColor = System.Drawing.Color.FromArgb(0, 128, 255);
            this._vscrollPointSel.DefaultValue = 0;
            this._vscrollPointSel.HighRange = 100;
            this._vscrollPointSel.InnerRectFillColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this._vscrollPointSel.InnerRectOutColor = System.Drawing.Color.Black;
            this._vscrollPointSel.Location = new System.Drawing.Point(3, 50);
            this._vscrollPointSel.LowRange = 0;
            this._vscrollPointSel.Name = "_vscrollPointSel";
            this._vscrollPointSel.OuterRectOutColor = System.Drawing.Color.Black;
            this._vscrollPointSel.Size = new System.Drawing.Size(431, 28);
            this._vscrollPointSel.SliderSize = 30;
            this._vscrollPointSel.TabIndex = 4;
            this._vscrollPointSel.TextColor = System.Drawing.Color.White;
            this._vscrollPointSel.TextSize = 8;
            this._vscrollPointSel.Value = 0;
            this._vscrollPointSel.ValueChanged += new System.EventHandler(this._vscrollPointSel_ValueChanged);
            // 
            // LFrameViewerUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._displayPanel);
            this.Controls.Add(this._panelBottom);
            this.Name = "LFrameViewerUC";
            this.Size = new System.Drawing.Size(437, 479);
            this.Load += new System.EventHandler(this.LFrameViewerUC_Load);
            this._panelBottom.ResumeLayout(false);
            this._panelBottom.PerformLayout();
            this.ResumeLayout(false);
        }

    }

}
