/*
 * Extension methods that draw a rectangle outline from float coordinates: one passes a
 * RectangleF's fields to DrawRectangle, the other wraps its values in a one-element array for
 * DrawRectangles.
 */
using System.Drawing;

namespace ValneVio.GUIUtils
{
    public static class GraphicsExtensions
    {
        public static void DrawRectangleF(this Graphics graphics, Pen pen, RectangleF rect)
        {
            graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static void DrawRectangleF(this Graphics graphics, Pen pen, float x, float y, float width, float height)
        {
            graphics.DrawRectangles(pen, new[] { new RectangleF(x, y, width, height) });
        }
    }
}
