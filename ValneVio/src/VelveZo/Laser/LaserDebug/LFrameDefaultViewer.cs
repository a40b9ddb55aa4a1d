/*
 * Shows a clone of a laser frame in a viewer control, scaled by a percentage and optionally turned
 * to grayscale. When output is started, it also sends each result to the connected laser devices.
 * The start button finds devices through DeviceLocator. Stopping output, or closing the form,
 * blanks and closes every device.
 */
using ValneVio.Laser;
using ValneVio.Laser.Blanking;
using ValneVio.Laser.LaserDebug;
using ValneVio.Laser.OutputDevices;
using ValneVio.SystemUtils;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VelveZo.Laser.LaserDebug
{
    /// <summary>
    /// Debugging form for quick and dirty viewing of LFrames.
    /// </summary>
    public class LFrameDefaultViewer : Form
    {
        LFrame sourceFrame;
        private LFrameViewerUC viewer;
        /// <summary>
        /// Null until the start button locates devices, and set back to null when output stops.
        /// </summary>
        LaserDevice[] devices;

        BlankOptimizer blankOptimizer = new BlankOptimizer();
        private IContainer components;
        private CheckBox checkStart;
        private ValneVio.GUIUtils.ValueEditBox scaleBox;
        private Label scaleLabel;
        private CheckBox checkMonochrome;

        public LFrameDefaultViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets current frame or gets copy of current frame.
        /// </summary>
        public LFrame Frame
        {
            // Returns the scaled and monochrome result held by the viewer, not sourceFrame.
            get { return viewer.Frame; }
            set
            {
                // Each update rebuilds its output from this stored copy, so scaling is never
                // applied twice.
                sourceFrame = (LFrame)value.Clone();
                UpdateFrame();
            }
        }

        public void TestKokot()
        {
        }

        void OnScaleChanged(object a, EventArgs b)
        {
            UpdateFrame();
        }

        void OnMonochromeChanged(object a, EventArgs b)
        {
            UpdateFrame();
        }

        void UpdateFrame()
        {
            if (sourceFrame == null)
            {
                return;
            }

            LFrame tempx = (LFrame)sourceFrame.Clone();

            for (int i = 0; i < tempx.Points.Length; i++)
            {
                // scaleBox runs from 0 to 100 with a default of 20, so x=1000 becomes 200; a value
                // of 0 puts every point at the origin.
                tempx.Points[i].x *= scaleBox.Value / 100f;
                tempx.Points[i].y *= scaleBox.Value / 100f;
            }

            if (checkMonochrome.Checked)
            {
                for (int i = 0; i < tempx.Points.Length; i++)
                {
                    // The strongest channel becomes the gray level, so (200,50,120) turns into
                    // (200,200,200).
                    byte max = tempx.Points[i].r;
                    if (tempx.Points[i].g > max)
                    {
                        max = tempx.Points[i].g;
                    }
                    if (tempx.Points[i].b > max)
                    {
                        max = tempx.Points[i].b;
                    }
                    tempx.Points[i].SetRGB(max, max, max);
                }
            }

            viewer.Frame = tempx;

            // Without started devices, only the preview is updated.
            if (devices == null || devices.Length == 0)
            {
                return;
            }

            uint delay;

            for(int i = 0; i < devices.Length; i++)
            {
                // The delay is 35 per point, so 500 points give 17500.
                delay = (uint)(tempx.TotalNumberOfPoints) * 35;
                devices[i].SendFrameOut(tempx, delay);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            checkStart = new CheckBox();
            scaleLabel = new Label();
            scaleBox = new ValneVio.GUIUtils.ValueEditBox();
            viewer = new LFrameViewerUC();
            checkMonochrome = new CheckBox();
            this.SuspendLayout();
            checkStart.Appearance = Appearance.Button;
            checkStart.AutoCheck = false;
            checkStart.Font = new System.Drawing.Font(StringTable.aft(614189679), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            checkStart.ForeColor = System.Drawing.Color.Green;
            checkStart.Location = new System.Drawing.Point(12, 12);
            checkStart.Name = StringTable.aft(614142758);
            checkStart.Size = new System.Drawing.Size(104, 24);
            checkStart.TabIndex = 2;
            checkStart.Text = StringTable.aft(614142723);
            checkStart.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            checkStart.UseVisualStyleBackColor = true;
            checkStart.Click += new EventHandler(delegate (object a, EventArgs b) {
                if (!checkStart.Checked)
                {
                    if (devices == null || devices.Length == 0)
                    {
                        if(!DeviceLocator.GetConnectedDevices(out devices))
                        {
                            checkStart.Text = StringTable.aft(614142723);
                            checkStart.ForeColor = System.Drawing.Color.Green;
                            checkStart.Checked = false;
                            return;
                        }
                    }
                    if (devices == null || devices.Length < 1)
                    {
                        return;
                    }

                    checkStart.Text = StringTable.aft(614142740);
                    checkStart.ForeColor = System.Drawing.Color.Red;
                    checkStart.Checked = true;

                    UpdateFrame();
                }
                else
                {
                    for (int i = 0; i<devices.Length; i++)
                    {
                        devices[i].SendBlankOut();
                        devices[i].Close();
                    }
                    devices = null;
                    checkStart.Text = StringTable.aft(614142723);
                    checkStart.ForeColor = System.Drawing.Color.Green;
                    checkStart.Checked = false;
                }
            });
            scaleLabel.AutoSize = true;
            scaleLabel.Location = new System.Drawing.Point(13, 59);
            scaleLabel.Name = StringTable.aft(614191496);
            scaleLabel.Size = new System.Drawing.Size(30, 13);
            scaleLabel.TabIndex = 4;
            scaleLabel.Text = StringTable.aft(614142775);
            scaleBox.ArrowsSize = 15;
            scaleBox.BackColor = System.Drawing.Color.Transparent;
            scaleBox.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            scaleBox.Cyclic = false;
            scaleBox.DefaultValue = 20F;
            scaleBox.FontSize = 10;
            scaleBox.Location = new System.Drawing.Point(12, 78);
            scaleBox.Max = 100F;
            scaleBox.Min = 0F;
            scaleBox.Name = StringTable.aft(614142787);
            scaleBox.NumberColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            scaleBox.NumOfDecimalPlaces = 0;
            scaleBox.Size = new System.Drawing.Size(104, 27);
            scaleBox.TabIndex = 3;
            scaleBox.Value = 20F;
            scaleBox.ValueChange = 1F;
            scaleBox.ValueChanged += new EventHandler(OnScaleChanged);
            viewer.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            viewer.Frame = null;
            viewer.Location = new System.Drawing.Point(122, 12);
            viewer.Name = StringTable.aft(614142801);
            viewer.Size = new System.Drawing.Size(986, 823);
            viewer.TabIndex = 0;
            checkMonochrome.AutoSize = true;
            checkMonochrome.Location = new System.Drawing.Point(16, 111);
            checkMonochrome.Name = StringTable.aft(614142820);
            checkMonochrome.Size = new System.Drawing.Size(81, 17);
            checkMonochrome.TabIndex = 5;
            checkMonochrome.Text = StringTable.aft(614142843);
            checkMonochrome.UseVisualStyleBackColor = true;
            checkMonochrome.CheckedChanged += new EventHandler(OnMonochromeChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1120, 847);
            this.Controls.Add(checkMonochrome);
            this.Controls.Add(scaleLabel);
            this.Controls.Add(scaleBox);
            this.Controls.Add(checkStart);
            this.Controls.Add(viewer);
            this.Name = StringTable.aft(614143116);
            this.Text = StringTable.aft(614143142);
            this.FormClosing += new FormClosingEventHandler((object a, FormClosingEventArgs b) => {
                if (devices != null)
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        devices[i].SendBlankOut();
                        devices[i].Close();
                    }
                }
            });
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
