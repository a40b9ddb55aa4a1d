/*
 * Creates new bitmaps filled with one colour, black unless another is given.
 */
using System.Drawing;


namespace ValneVio.GUIUtils
{
    public static class BitmapUtils
    {
        public static Bitmap CreateEmptyBitmap(int width, int height)
        {
            return CreateEmptyBitmap(width, height, Color.Black);
        }

        public static Bitmap CreateEmptyBitmap(int width, int height, Color backgroundColor)
        {
            // The fill is painted through a temporary Graphics that is disposed before the bitmap
            // is returned.
            Bitmap returnValue = new Bitmap(width, height);
            Graphics graph = Graphics.FromImage(returnValue);
            graph.Clear(backgroundColor);
            graph.Dispose();
            return returnValue;
        }
    }
}
