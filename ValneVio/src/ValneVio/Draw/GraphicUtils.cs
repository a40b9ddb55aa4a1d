/*
 * ImageRenderer keeps a width × height image as a row-major byte array with four bytes per pixel
 * in blue, green, red, alpha order. It draws straight lines into that array and hands it to
 * WPFUtils.PixelsToBitmapSource to build a displayable bitmap.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace ValneVio.Draw
{
    public class GraphicUtils
    {
        public GraphicUtils()
        {
        }
    }

    public class ImageRenderer
    {
        private byte[] colors;
        private int width, height;

        public ImageRenderer(int width, int height)
        {
            Resize(width, height);
        }

        public int Width
        {
            get
            {
                return width;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        /// <summary>
        /// Replaces the pixel array, so previous drawing is lost, and leaves every byte zero.
        /// </summary>
        public void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            colors = new byte[width * height * 4];
            Clear();
        }

        public void Clear()
        {
            for (int i = 0; i < width * height * 4; ++i)
                colors[i] = 0;
        }

        /// <summary>
        /// Coordinates are truncated to int before drawing.
        /// </summary>
        public void DrawLine(Color color, Point point1, Point point2)
        {
            DrawLine(color, (int)point1.X, (int)point1.Y, (int)point2.X, (int)point2.Y);
        }

        /// <summary>
        /// Steps one pixel at a time along the longer axis and places the other coordinate by
        /// linear interpolation, truncating toward zero; every drawn pixel gets alpha 255. A line
        /// with any endpoint outside the image is not drawn at all.
        /// </summary>
        public void DrawLine(Color color, int p1x, int p1y, int p2x, int p2y)
        {

            // Mostly horizontal case. Endpoints are swapped so x rises; from (0,0) to (4,2), t
            // takes the values 0, .25, .5, .75 and 1, so y gets 0, 0, 1, 1 and 2.
            if (Math.Abs(p2y - p1y) < Math.Abs(p2x - p1x))
            {
                if (p2x < p1x)
                {
                    int t = p1x;
                    p1x = p2x;
                    p2x = t;
                    t = p1y;
                    p1y = p2y;
                    p2y = t;
                }
                int distanceX = p2x - p1x;
                int distanceY = p2y - p1y;
                float distanceXF = distanceX;
                // After the swap, p1x ≤ p2x, so checking p1x against 0 and p2x against width
                // covers the whole x range.
                if (p1x < 0 || width <= p2x || p1y < 0 || height <= p1y || p2y < 0 || height <= p2y)
                    return;
                for (int x = p1x; x <= p2x; ++x)
                {
                    float result = (x - p1x) / distanceXF;
                    int i1 = ((p1y + ((int)(result * distanceY))) * width + x) * 4;
                    colors[i1] = color.B;
                    colors[i1 + 1] = color.G;
                    colors[i1 + 2] = color.R;
                    colors[i1 + 3] = 255;
                }
                return;
            }

            // Mostly vertical case, including single points; endpoints are swapped so y rises.
            if (p2y < p1y)
            {
                int t = p1y;
                p1y = p2y;
                p2y = t;
                t = p1x;
                p1x = p2x;
                p2x = t;
            }
            if (p1x < 0 || width <= p1x || p2x < 0 || width <= p2x || p1y < 0 || height <= p1y || p2y < 0 || height <= p2y)
                return;

            int distanceX2 = p2x - p1x;
            float distanceY2 = p2y - p1y;
            for (int y = p1y; y <= p2y; ++y)
            {
                // distanceY2 is zero only when both endpoints are the same pixel, since |dy| ≥
                // |dx| here, and the guard avoids dividing by it.
                float result = distanceY2 == 0 ? 0 : (y - p1y) / distanceY2;
                int x = p1x + (int)(result * distanceX2);
                int i1 = (y * width + x) * 4;
                colors[i1] = color.B;
                colors[i1 + 1] = color.G;
                colors[i1 + 2] = color.R;
                colors[i1 + 3] = 255;
            }
        }

        public BitmapSource GenerateBitmapSource()
        {
            return ValneVio.WPF.WPFUtils.PixelsToBitmapSource(colors, width, height);
        }
    }
}
