/*
 * Gives per-pixel read and write access to a bitmap through LockBits. Init locks the whole image
 * as 32-bit pixels, GetColor and SetColor address the locked memory directly, and Close unlocks
 * it. Init must come before any access and Close after the last one, and SetColor refuses writes
 * unless Init was given enableWrite.
 */
using System.Drawing;
using System.Drawing.Imaging;

using ValneVio.Mathematics;

namespace ValneVio.GUIUtils
{
    public class BitmapPointParser
    {
        bool writeEnabled;
        Bitmap bitmap;
        BitmapData data;

        /// <summary>
        /// init data in bitmap
        /// </summary>
        /// <param name="btmp"></param>
        /// <param name="enableWrite"></param>
        public void Init(Bitmap btmp, bool enableWrite = false)
        {
            writeEnabled = enableWrite;
            bitmap = btmp;
            data = btmp.LockBits(new Rectangle(0, 0, btmp.Width, btmp.Height), writeEnabled ? ImageLockMode.ReadWrite : ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
        }

        /// <summary>
        /// Each pixel is 4 bytes stored blue, green, red, then the fourth byte, so its address is
        /// Scan0 + Stride * y + 4 * x; for x = 2, y = 1 and a stride of 40, that is byte 48.
        /// Coordinates outside the image return Color.Transparent.
        /// </summary>
        unsafe public Color GetColor(int x, int y)
        {
            if (!MathUtils.IsInRange(x, 0, bitmap.Width - 1) || !MathUtils.IsInRange(y, 0, bitmap.Height - 1))
            {
                return Color.Transparent;
            }

            byte* row = (byte*)data.Scan0;
            row += data.Stride * y;
            row += 4 * x;
            return Color.FromArgb(row[3], row[2], row[1], row[0]);
        }

        /// <summary>
        /// Writes the same byte layout that GetColor reads. Returns false without writing when the
        /// point is out of range or the bitmap was locked read-only.
        /// </summary>
        unsafe public bool SetColor(int x, int y, Color c) 
        {
            if (!MathUtils.IsInRange(x, 0, bitmap.Width - 1) || !MathUtils.IsInRange(y, 0, bitmap.Height - 1) || !writeEnabled)
            {
                return false;
            }

            byte* row = (byte*)data.Scan0;
            row += data.Stride * y;
            row += 4 * x;
            row[0] = c.B;
            row[1] = c.G;
            row[2] = c.R;
            row[3] = c.A;
            return true;
        }

        /// <summary>
        /// Call once after Init; it releases the lock so the bitmap can be drawn or locked again.
        /// </summary>
        public void Close()
        {
            bitmap.UnlockBits(data);
            data = null;
            bitmap = null;
        }

    }


}
