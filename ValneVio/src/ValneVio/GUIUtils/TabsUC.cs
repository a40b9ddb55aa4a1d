/*
 * Shows a horizontal strip of text tabs, drawn first into an off-screen bitmap and then copied to
 * the screen. Each paint measures every name and stores its rectangle in tabBounds, drawing the
 * selected tab in bold. A left click selects the tab whose stored rectangle holds the point and
 * raises TabChanged. Because bounds are filled only while painting, a click after TabNames is set
 * but before the next paint hits no tab. The bitmap is rebuilt on every resize, and painting is
 * skipped while width or height is zero.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace ValneVio.GUIUtils
{
    public class TabsUC : UserControl
    {
        public event EventHandler TabChanged;
        private string[] tabNames = new string[0];
        /// <summary>
        /// One rectangle per name, reallocated whenever TabNames is set and filled by HandlePaint.
        /// </summary>
        private RectangleF[] tabBounds = new RectangleF[0];

        /// <summary>
        /// -1 means no tab is selected.
        /// </summary>
        private int selectedTab = -1;

        private Color backgroundColor = SystemColors.Window;
        private Bitmap buffer;
        private int scrollOffset;
        private IContainer components;

        public TabsUC()
        {
            InitializeComponent();

            // Creates the first buffer at the designer size of 487x25.
            HandleResize(null, null);
        }
        private void HandleLoad(object sender, EventArgs e)
        {
            Invalidate();
        }
        public string[] TabNames
        {
            get
            {
                return tabNames;
            }
            set
            {
                tabNames = value;
                if(tabNames == null)
                {
                    tabNames = new string[0];
                }
                if(tabNames.Length > 0)
                {
                    // A selection that is still in range is kept; otherwise the first tab is
                    // selected. An empty list leaves selectedTab as it was.
                    if(selectedTab < 0 ||tabNames.Length <= selectedTab) selectedTab = 0;
                }
                
                tabBounds = new RectangleF[tabNames.Length];

                Invalidate();
            }
        }

        public int SelectedTab
        {
            get
            {
                return selectedTab;
            }

            set
            {
                // Clamped to the tab range. With 3 tabs, 7 becomes 2 and -4 becomes 0; with no
                // tabs any value becomes -1. TabChanged is not raised here.
                selectedTab = value;


                if(tabNames.Length == 0)
                {
                    selectedTab = -1;
                    Invalidate();
                    return;
                }
                if(selectedTab < 0)
                {
                    selectedTab = 0;
                    Invalidate();
                    return;
                }
                if(selectedTab >= tabNames.Length)
                {
                    selectedTab = tabNames.Length - 1;
                    Invalidate();
                    return;
                }
                Invalidate();
            }
        }


        private void HandlePaint(object sender, PaintEventArgs e)
        {
            // Null while the control has zero size.
            if(buffer == null)
            {
                return;
            }
            Graphics g = Graphics.FromImage(buffer);
            g.Clear(backgroundColor);
            
            float position = -scrollOffset;

            Font font = Utils.GetSafeFont(9, "Segoe UI", FontStyle.Regular);
            Brush brush = new SolidBrush(Color.Black);
            Font selFont = Utils.GetSafeFont(9, "Segoe UI", FontStyle.Bold);
            StringFormat sf = new StringFormat();
            // Right-aligns text in its rectangle, so the 10-pixel margin lands on the tab's left
            // side.
            sf.Alignment = StringAlignment.Far;

            for(int i = 0; i < tabNames.Length; i++)
            {
                // Measured with the regular font even for the bold tab. A name measuring 40x15 at
                // position 0 gets X=0 and width 50, so the next tab starts at 50.
                SizeF sizeF = g.MeasureString(tabNames[i], font);
                tabBounds[i].Width = sizeF.Width;
                tabBounds[i].Height = sizeF.Height;
                tabBounds[i].X = position;
                tabBounds[i].Y = 0;
                tabBounds[i].Width += 10;//margin
                position += tabBounds[i].Width;

                if(selectedTab == i)
                {
                    g.DrawString(tabNames[i], selFont, brush, tabBounds[i]);
                }
                else
                {
                    g.DrawString(tabNames[i], font, brush, tabBounds[i]);
                }
            }
            e.Graphics.DrawImage(buffer, 0, 0);
        }

        private void HandleResize(object sender, EventArgs e)
        {
            // Any old bitmap is dropped first, so a zero size leaves no buffer.
            buffer = null;
            if(Width == 0 || Height == 0)
            {
                return;
            }
            buffer = new Bitmap(Width, Height);
            Invalidate();
        }

        /// <summary>
        /// Skipping the background erase avoids flicker, since HandlePaint covers the whole area
        /// from the buffer.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //do nothing - this will prevent flickering!
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The click handler sets selectedTab without clamping and raises TabChanged with null
        /// arguments, including when the already selected tab is clicked.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TabsUC";
            this.Size = new System.Drawing.Size(487, 25);
            this.Load += this.HandleLoad;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HandlePaint);
            this.MouseClick += (a, b) =>
            {
                if(b.Button == MouseButtons.Left)
                {
                    for(int i = 0; i < tabBounds.Length; i++)
                    {
                        if(tabBounds[i].Contains(b.X, b.Y))
                        {
                            selectedTab = i;
                            Invalidate();
                            if(TabChanged != null)
                            {
                                TabChanged(this, null);
                            }
                        }
                    }
                }
            };
            this.Resize += new System.EventHandler(this.HandleResize);
            this.ResumeLayout(false);

        }
    }
}
