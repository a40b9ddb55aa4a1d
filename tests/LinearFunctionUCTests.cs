using System.Drawing;
using System.Windows.Forms;
using ValneVio.Laser;
using Xunit;

public class LinearFunctionUCTests
{
    class ClickedUC : LinearFunctionUC
    {
        public void Click(MouseButtons button, int clicks, int x, int y)
        {
            var e = new MouseEventArgs(button, clicks, x, y, 0);
            if (clicks == 2) OnMouseDoubleClick(e); else { OnMouseDown(e); OnMouseUp(e); }
        }
    }

    [Fact]
    public void DoubleClickAddsPoint_ClickSelectsIt_RightClickRemovesIt()
    {
        var func = new LinearFunction(new Rectangle(0, 0, 100, 100));
        var uc = new ClickedUC();
        var frm = new Form();
        frm.Controls.Add(uc);
        Point[] added = null;
        int x = 0, y = 0;
        frm.Shown += (s, e) =>
        {
            // A 200x200 draw area (one-pixel margin) over the 100x100 function: GUI (101, 151) is (50, 25).
            uc.Size = new Size(202, 202);
            uc.Function = func;
            uc.Click(MouseButtons.Left, 2, 101, 151);
            added = func.Points;
            uc.Click(MouseButtons.Left, 1, 101, 151);
            x = uc.SelectedPointX; y = uc.SelectedPointY;
            uc.Click(MouseButtons.Right, 1, 101, 151);
            frm.Close();
        };
        frm.ShowDialog();

        Assert.Equal(new[] { new Point(50, 25) }, added);
        Assert.Equal((50, 25), (x, y));
        Assert.Empty(func.Points);
    }
}
