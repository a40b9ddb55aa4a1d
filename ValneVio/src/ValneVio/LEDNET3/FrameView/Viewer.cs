/*
 * Provides a WinForms preview window for LED animation files. OpenBro asks
 * LNTFileUtils.TryToOpenFile for an ILNTFileReader, sets the frame spinner to 1..NumOfFrames and
 * loads the first frame. Moving the spinner seeks with GotoFrame and reads one frame with
 * GetNextFrame. UpdateBitmap passes the current RGBWFrame to a FramePreviewRenderer, adding the
 * reader's visual representation when Show viewer is checked, and the panel's Paint handler draws
 * the renderer's bitmap. The reader stays open until another file is opened or the form closes.
 */
using ValneVio.LEDNET3.FrameConstruct;
using ValneVio.LEDNET3.LNTFiles;
using ValneVio.LEDNET3.VisualRepresentation;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using ValneVio.GUIUtils;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace ValneVio.LEDNET3.FrameView
{
    public class Viewer : Form
    {
        /// <summary>
        /// Set before the form loads; OnLoad opens this file.
        /// </summary>
        string fileName = null;

        public Viewer()
        {
            InitializeComponent();
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        void OnLoad(object sender, EventArgs e)
        {
            // Sizes the canvas to the panel before the first render.
            OnResize(this, null);
            OpenBro(FileName);
        }

        void OnResize(object sender, EventArgs e)
        {
            framePlayer.ResizeCanvas(tablePanel.Width, tablePanel.Height);
            UpdateBitmap();
        }

        /// <summary>
        /// Left empty so the form does not erase its background; tablePanel's Paint handler draws
        /// the renderer bitmap instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            if (frameLoader == null)
            {
                return;
            }
            // The spinner is 1-based and the reader is 0-based, so spinner value 5 seeks to frame
            // 4.
            if (frameLoader.GotoFrame((int)(frameEditor.Value - 1)))
            {
                frame = frameLoader.GetNextFrame();
                UpdateBitmap();
            }
            else
            {
                // A failed seek clears the frame and shows the reader's LastError, but it does not
                // re-render, so the old bitmap stays on screen until the next UpdateBitmap.
                frame = null;
                padding.Text = frameLoader.LastError;
            }
        }

        void OnFirstClick(object sender, EventArgs e)
        {
            frameEditor.Value = 1;
            OnValueChanged(this, null);
        }

        void OnLastClick(object sender, EventArgs e)
        {
            frameEditor.Value = frameEditor.Max;
            OnValueChanged(this, null);
        }

        void OnFileOpen(object sender, EventArgs e)
        {
            // The previous reader is closed and the view blanked before the dialog opens, so
            // cancelling leaves no file open.
            if (frameLoader != null)
            {
                frameLoader.Close();
                frameLoader = null;
                UpdateBitmap();
            }
            OpenFileDialog od = new OpenFileDialog();
            od.Multiselect = false;
            od.Filter = "LN file formats (*.ln*)|*.ln*|GT3 frames (*.gt3)|*.gt3|LN1 file formats (*.ln?)|*.ln?|LN2 file formats (*.ln2)|*.ln2|Ledit3 animations (*.lt*)|*.lt*|EMP animations (*.emp)|*.emp|All files (*.*)|*.*";

            if (od.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            OpenBro(od.FileName);
        }

        void OnGoClick(object sender, EventArgs e)
        {
            UpdateBitmap();
        }

        void OpenBro(string name)
        {
            frameLoader = LNTFileUtils.TryToOpenFile(name);
            // On failure the spinner is reset to a single frame and the title and file name are
            // cleared.
            if (frameLoader == null)
            {
                numOfFrames.Text = "0";
                frameEditor.Min = 1;
                frameEditor.Max = 1;
                frameEditor.Value = 1;
                padding.Text = "Failed to open LN file";
                FileName = string.Empty;
                this.Text = "LEDNET 3 LNT Preview";
                return;
            }

            numOfFrames.Text = frameLoader.NumOfFrames.ToString();
            frameEditor.Min = 1;
            // Min is set before Max and Value, so Value 1 always lies within the new range.
            frameEditor.Max = frameLoader.NumOfFrames;
            frameEditor.Value = 1;

            frame = frameLoader.GetNextFrame();

            if (frame == null)
            {
                padding.Text = string.Empty;
            }
            else
            {
                padding.Text = frameLoader.LastError;
            }

            UpdateBitmap();


            FileName = name;
            this.Text = "LEDNET 3 LNT Preview of: " + name;

            float playDuration = 0;
            // For example, 300 frames at 25 FPS give 12.00 s. An FPS of 0 or less leaves the
            // duration at 0 instead of dividing by it.
            if (frameLoader.FPS > 0)
            {
                playDuration = (float)frameLoader.NumOfFrames / (float)frameLoader.FPS;
            }

            fpsLabel.Text = "FPS: " + frameLoader.FPS.ToString() + ", num of frames: " + frameLoader.NumOfFrames.ToString() + ", play duration: " + playDuration.ToString("0.00") + "s";
        }

        void UpdateBitmap()
        {
            if (this.frameLoader != null)
            {
                VREthernet viewer = null;
                // When the checkbox is unchecked, viewer stays null and the renderer draws the
                // frame on its own.
                if (showViewer.Checked == true)
                {
                    viewer = this.frameLoader.GetVisualRep();
                }

                framePlayer.Render(frame, viewer);
            }
            else
            {
                // With no open file the renderer gets null for both frame and representation.
                framePlayer.Render(null, null);
            }

            // Invalidate makes the panel repaint, and its Paint handler draws the updated bitmap.
            tablePanel.Invalidate();
        }



        #region Windows Form Designer generated code


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Deigner support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.menu = new System.Windows.Forms.MenuStrip();
            this.file = new System.Windows.Forms.ToolStripMenuItem();
            this.open = new System.Windows.Forms.ToolStripMenuItem();
            this.tablePanel = new System.Windows.Forms.Panel();
            this.menuPanel = new System.Windows.Forms.Panel();
            this.showViewer = new System.Windows.Forms.CheckBox();
            this.playerOnRight = new System.Windows.Forms.Button();
            this.play_OnLeft_ = new System.Windows.Forms.Button();
            this.numOfFrames = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.frameEditor = new ValneVio.GUIUtils.ValueEditBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.padding = new System.Windows.Forms.ToolStripStatusLabel();
            this.fpsLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.menu.SuspendLayout();
            this.menuPanel.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.file});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(772, 24);
            this.menu.TabIndex = 0;
            this.menu.Text = "menu";
            // 
            // file
            // 
            this.file.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.open});
            this.file.Name = "file";
            this.file.Size = new System.Drawing.Size(37, 20);
            this.file.Text = "File";
            // 
            // open
            // 
            this.open.Name = "open";
            this.open.Size = new System.Drawing.Size(103, 22);
            this.open.Text = "Open";
            this.open.Click += new System.EventHandler(this.OnFileOpen);
            // 
            // tablePanel
            // 
            this.tablePanel.BackColor = System.Drawing.Color.Transparent;
            this.tablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tablePanel.Location = new System.Drawing.Point(0, 54);
            this.tablePanel.Name = "tablePanel";
            this.tablePanel.Size = new System.Drawing.Size(772, 432);
            this.tablePanel.TabIndex = 2;
            this.tablePanel.Paint += new System.Windows.Forms.PaintEventHandler((sender, e) =>
            {
                e.Graphics.DrawImage(framePlayer.GetBitmap(), new System.Drawing.Point(0, 0));
            });
            // 
            // menuPanel
            // 
            this.menuPanel.Controls.Add(this.showViewer);
            this.menuPanel.Controls.Add(this.playerOnRight);
            this.menuPanel.Controls.Add(this.play_OnLeft_);
            this.menuPanel.Controls.Add(this.numOfFrames);
            this.menuPanel.Controls.Add(this.label1);
            this.menuPanel.Controls.Add(this.frameEditor);
            this.menuPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.menuPanel.Location = new System.Drawing.Point(0, 24);
            this.menuPanel.Name = "menuPanel";
            this.menuPanel.Size = new System.Drawing.Size(772, 30);
            this.menuPanel.TabIndex = 3;
            // 
            // showViewer
            // 
            this.showViewer.Appearance = System.Windows.Forms.Appearance.Button;
            this.showViewer.Checked = true;
            this.showViewer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showViewer.Location = new System.Drawing.Point(3, 3);
            this.showViewer.Name = "showViewer";
            this.showViewer.Size = new System.Drawing.Size(69, 23);
            this.showViewer.TabIndex = 3;
            this.showViewer.Text = "Show viewer";
            this.showViewer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.showViewer.UseVisualStyleBackColor = true;
            this.showViewer.Click += new System.EventHandler(this.OnGoClick);
            // 
            // playerOnRight
            // 
            this.playerOnRight.Location = new System.Drawing.Point(115, 3);
            this.playerOnRight.Name = "playerOnRight";
            this.playerOnRight.Size = new System.Drawing.Size(26, 23);
            this.playerOnRight.TabIndex = 2;
            this.playerOnRight.Text = " >>";
            this.playerOnRight.UseVisualStyleBackColor = true;
            this.playerOnRight.Click += new System.EventHandler(this.OnLastClick);
            // 
            // play_OnLeft_
            // 
            this.play_OnLeft_.Location = new System.Drawing.Point(90, 3);
            this.play_OnLeft_.Name = "play_OnLeft_";
            this.play_OnLeft_.Size = new System.Drawing.Size(26, 23);
            this.play_OnLeft_.TabIndex = 2;
            this.play_OnLeft_.Text = "<<";
            this.play_OnLeft_.UseVisualStyleBackColor = true;
            this.play_OnLeft_.Click += new System.EventHandler(this.OnFirstClick);
            // 
            // numOfFrames
            // 
            this.numOfFrames.Location = new System.Drawing.Point(292, 8);
            this.numOfFrames.Name = "numOfFrames";
            this.numOfFrames.Size = new System.Drawing.Size(75, 13);
            this.numOfFrames.TabIndex = 1;
            this.numOfFrames.Text = "num";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(154, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Frame:";
            // 
            // frameEditor
            // 
            this.frameEditor.ArrowsSize = 15;
            this.frameEditor.BackColor = System.Drawing.Color.Transparent;
            this.frameEditor.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            this.frameEditor.Cyclic = false;
            this.frameEditor.DefaultValue = 1F;
            this.frameEditor.FontSize = 10;
            this.frameEditor.Location = new System.Drawing.Point(199, 4);
            this.frameEditor.Max = 1F;
            this.frameEditor.Min = 1F;
            this.frameEditor.Name = "valueEditBox1";
            this.frameEditor.NumberColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.frameEditor.NumOfDecimalPlaces = 0;
            this.frameEditor.Size = new System.Drawing.Size(87, 23);
            this.frameEditor.TabIndex = 0;
            this.frameEditor.Value = 1F;
            this.frameEditor.ValueChange = 1F;
            this.frameEditor.ValueChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.padding,
            this.fpsLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 486);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(772, 22);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // padding
            // 
            this.padding.Name = "padding";
            this.padding.Size = new System.Drawing.Size(0, 17);
            // 
            // fpsLabel
            // 
            this.fpsLabel.Name = "fpsLabel";
            this.fpsLabel.Size = new System.Drawing.Size(39, 17);
            this.fpsLabel.Text = "label1";
            // 
            // LNTPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(772, 508);
            this.Controls.Add(this.tablePanel);
            this.Controls.Add(this.menuPanel);
            this.Controls.Add(this.menu);
            this.Controls.Add(this.statusStrip1);
            this.MainMenuStrip = this.menu;
            this.Name = "LNTPlayer";
            this.ShowIcon = false;
            this.Text = "LEDNET 3 LNT Preview";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler((sender, e) =>
            {
                if (frameLoader != null)
                {
                    frameLoader.Close();
                }
            });
            this.Load += new System.EventHandler(this.OnLoad);
            this.SizeChanged += new System.EventHandler(this.OnResize);
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.menuPanel.ResumeLayout(false);
            this.menuPanel.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        #endregion

        System.ComponentModel.IContainer components = null;
        System.Windows.Forms.MenuStrip menu;
        System.Windows.Forms.ToolStripMenuItem file;
        System.Windows.Forms.ToolStripMenuItem open;
        System.Windows.Forms.Panel tablePanel;
        System.Windows.Forms.Panel menuPanel;
        System.Windows.Forms.Label label1;

        ValneVio.GUIUtils.ValueEditBox frameEditor;

        System.Windows.Forms.Label numOfFrames;
        System.Windows.Forms.Button play_OnLeft_;
        System.Windows.Forms.Button playerOnRight;
        System.Windows.Forms.StatusStrip statusStrip1;
        System.Windows.Forms.ToolStripStatusLabel padding;
        System.Windows.Forms.CheckBox showViewer;
        System.Windows.Forms.ToolStripStatusLabel fpsLabel;

        //===================================================
        //================= My code =========================
        //===================================================
        ILNTFileReader frameLoader;
        /// <summary>
        /// Owns the preview bitmap, which ResizeCanvas sizes and the panel's Paint handler draws.
        /// </summary>
        FramePreviewRenderer framePlayer = new FramePreviewRenderer();
        /// <summary>
        /// The frame currently shown; it is null when no file is loaded or the last seek failed.
        /// </summary>
        RGBWFrame frame;
    }
}
