using System.Drawing;
using System.Windows.Forms;

using ValneVio.SystemUtils;

using System.Drawing.Imaging;
using ValneVio.Mathematics;

namespace ValneVio.GUIUtils
{
    /// <summary>
    /// Control for drawing a bitmap. Ficably same like picturebox.
    /// </summary>
    public partial class BitmapPanel : UserControl
    {
        Bitmap bitmap;

        /// <summary>
        /// Color in space, where no bitmap exist. Checked.
        /// </summary>
        public Color NoBitmapColor
        {
            get { return noBitmapColor; }
            set { noBitmapColor = value; }
        }

        public BitmapPanel()
        {
            InitializeComponent();
        }

        Color noBitmapColor = SystemColors.Control;

        private void UserControl1_Paint(object sender, PaintEventArgs e)
        {
            if (bitmap == null)
            {
                e.Graphics.FillRectangle(new SolidBrush(noBitmapColor), 0, 0, Width, Height);
                return;
            }
            e.Graphics.DrawImage(bitmap, 0, 0, Width, Height);
        }


        /// <summary>
        /// External setter for this bitmap that can be drawen in paint. Checked
        /// </summary>
        public Bitmap DrawBitmap
        {
            get { return bitmap; }
            set { bitmap = value; this.Invalidate(); }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // background painting is suppressed
        }
    }
}
