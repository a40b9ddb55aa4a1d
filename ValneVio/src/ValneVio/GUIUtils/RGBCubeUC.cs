/*
 * Shows a picture from Resources2.GetBitmap with seven clickable markers, one for each
 * RGBCubeColors entry before NumberOfBalanceColors, and tracks which one is selected. The
 * constructor fixes the marker positions. PaintBitmap draws the picture and a small square per
 * marker, highlighting the selected one. A left click selects the nearest marker within reach or
 * clears the selection, then repaints and raises SelectedPointChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using ValneVio.Mathematics;


namespace ValneVio.GUIUtils
{
    public class RGBCubeUC : CustomDrawControl
    {
        /// <summary>
        /// Raised only by the click handler, with null EventArgs; setting SelectedPoint from code
        /// does not raise it.
        /// </summary>
        private EventHandler<EventArgs> selectedPointChange;
        [System.ComponentModel.Category("Selection")]
        public event EventHandler<EventArgs> SelectedPointChanged
        {
            add { selectedPointChange += value; }
            remove { selectedPointChange -= value; }
        }

        SolidBrush emptyPointBrush = new SolidBrush(Color.White);
        SolidBrush balancePointBrush = new SolidBrush(Color.Red);

        Pen emptyPointPen = new Pen(Color.Gray, (float)2);
        Pen occupiedPointPen = new Pen(Color.FromArgb(255, 128, 0, 0), (float)2);

        /// <summary>
        /// NumberOfBalanceColors is the count of the entries before it (7) and sizes balancePoints;
        /// it is not a marker itself.
        /// </summary>
        public enum RGBCubeColors { White = 0, Red, Green, Blue, Cyan, Magenta, Yellow, NumberOfBalanceColors }

        PointF[] balancePoints;
        /// <summary>
        /// -1 means no selection; no marker index matches it, so every marker is drawn unselected.
        /// </summary>
        int selectedPoint = (int)-1;
        public int SelectedPoint
        { get { return selectedPoint; } set { selectedPoint = value; Invalidate(); } }

        private System.ComponentModel.IContainer components = null;

        public RGBCubeUC()
        {
            balancePoints = new PointF[(int)RGBCubeColors.NumberOfBalanceColors];

            // Fixed pixel positions that do not follow the control's size.
            balancePoints[(int)RGBCubeColors.White] = new Point(67, 60);
            balancePoints[(int)RGBCubeColors.Red] = new Point(102, 115);
            balancePoints[(int)RGBCubeColors.Green] = new Point(4, 60);
            balancePoints[(int)RGBCubeColors.Blue] = new Point(102, 4);
            balancePoints[(int)RGBCubeColors.Cyan] = new Point(34, 4);
            balancePoints[(int)RGBCubeColors.Magenta] = new Point(133, 60);
            balancePoints[(int)RGBCubeColors.Yellow] = new Point(34, 115);

            InitializeComponent();
        }

        protected override void PaintBitmap(Graphics memGr, Bitmap bitmap)
        {
            // Clearing to black first leaves black wherever the picture, drawn at its natural size
            // from the origin, does not reach.
            Bitmap gamutBitmap = Resources2.GetBitmap();
            memGr.Clear(Color.Black);
            Rectangle rect = new Rectangle(0, 0, gamutBitmap.Width, gamutBitmap.Height);

            memGr.DrawImage((Image)Resources2.GetBitmap(), rect);


            Rectangle ellipseRect;

            for (int k = 0; k < balancePoints.Length; k++)
            {
                // A 6 x 6 square starting 3 pixels up and left of the marker, for example 64..70
                // by 57..63 for White at (67, 60).
                ellipseRect = new Rectangle((int)(balancePoints[k].X) - 3, (int)(balancePoints[k].Y) - 3, 6, 6);
                memGr.FillRectangle(k == selectedPoint ? balancePointBrush : emptyPointBrush, ellipseRect);
                memGr.DrawRectangle(k == selectedPoint ? occupiedPointPen : emptyPointPen, ellipseRect);
            }
        }

        private void RGBCubeMouseClicked(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            PointF p = new PointF((float)e.X, (float)e.Y);

            float sqDist, minSqDist = (float)float.MaxValue;
            int closestK = -1;

            for (int k = 0; k < balancePoints.Length; k++)
            {
                sqDist = (float)Distances.SquarePtDistance(p.X, p.Y, balancePoints[k].X, balancePoints[k].Y);
                // A marker qualifies only when SquarePtDistance is below 20 * 20 = 400 and below
                // the best value so far; the strict comparison keeps the earlier index on ties.
                if (sqDist < 20 * 20 && sqDist < minSqDist)
                {
                    closestK = k;
                    minSqDist = sqDist;
                }
            }

            // A click that no marker qualifies for leaves closestK at -1, which clears the
            // selection.
            selectedPoint = closestK;

            Invalidate();

            if (selectedPointChange != null)
                selectedPointChange(this, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Default size 170 x 161; selection reacts to MouseClick.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RGBCubeUC";
            this.Size = new System.Drawing.Size(170, 161);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RGBCubeMouseClicked);
            this.ResumeLayout(false);
        }
    }
}
