using System.Drawing;
using System.Windows.Forms;
using ValneVio.Laser;
using ValneVio.Laser.LaserDebug;
using Xunit;

public class LFrameViewerUCTests
{
    [Fact]
    public void NextPointButton_SelectsTheDrawnPoint()
    {
        var viewer = new LFrameViewerUC();
        using (var form = new Form { ClientSize = viewer.Size })
        {
            form.Controls.Add(viewer);
            form.Show();
            // Blank points draw their marks without lines; the first one sits in the middle.
            var frame = new LFrame();
            frame.AddPoint(LPoint.MakePoint(0, 0, 1, Color.Black));
            frame.AddPoint(LPoint.MakePoint(16384, 0, 1, Color.Black));
            viewer.Frame = frame;

            var panel = viewer.Controls["_displayPanel"];
            Color Middle()
            {
                var bitmap = new Bitmap(panel.Width, panel.Height);
                panel.DrawToBitmap(bitmap, panel.ClientRectangle);
                return bitmap.GetPixel(panel.Width / 2, panel.Height / 2);
            }

            Assert.Equal(Color.Orange.ToArgb(), Middle().ToArgb());
            ((Button)viewer.Controls.Find("_buttonPointN", true)[0]).PerformClick();
            Assert.Equal(Color.Aqua.ToArgb(), Middle().ToArgb());
        }
    }
}
