using ValneVio.Performance;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = ValneVio.Performance.Color;
using Pen = System.Windows.Media.Pen;
using PixelFormat = System.Windows.Media.PixelFormat;
using Point = System.Windows.Point;

namespace ValneVio.WPF
{
    /// <summary>
    /// Call-static utility class for multiple WPF utilities. Although only a little class, offers very useful
    /// methods, which you may want to use in the future again and again...
    /// 
    /// Most of the methods or properties are related to drawing or windows or bitmaps.
    /// </summary>
    public class WPFUtils
    {
        /// <summary>
        /// Releases the GDI handle created by Bitmap.GetHbitmap. Without this call, every
        /// conversion leaves one handle allocated.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public WPFUtils()
        {
        }

        /// <summary>
        /// Tells if either of Ctrl keys is down.
        /// </summary>
        public static bool IsCtrlDown => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        /// <summary>
        /// Tells if either of Shift keys is down.
        /// </summary>
        public static bool IsShiftDown => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

        #region Drawing utils

        /// <summary>
        /// Gets bezier spline point position by a t-value.
        /// </summary>
        public static Point PointInBezierCurve(double f, Point point1, Point point2, Point point3, Point point4)
        {
            // This is a cubic Bezier in Bernstein form: f = 0 gives point1 and f = 1 gives point4.
            // At f = 0.5 the four points are weighted 1/8, 3/8, 3/8 and 1/8.
            double fCurvePosX = (1 - f) * (1 - f) * (1 - f) * point1.X +
                3 * f * (1 - f) * (1 - f) * point2.X +
                3 * f * f * (1 - f) * point3.X +
                f * f * f * point4.X;

            double fCurvePosY = (1 - f) * (1 - f) * (1 - f) * point1.Y +
                3 * f * (1 - f) * (1 - f) * point2.Y +
                3 * f * f * (1 - f) * point3.Y +
                f * f * f * point4.Y;

            return new Point(fCurvePosX, fCurvePosY);
        }

        /// <summary>
        /// Draws a rounded rectangle with a given brush, pen, area and radius to a given drawingcontext.
        /// </summary>
        public static void DrawRectangle(DrawingContext dc, Brush brush, Pen pen, Rect area, double radius)
        {
            // The radius is capped at half the shorter side so that neighbouring corners cannot
            // overlap. For example, a 40x10 area with radius 8 is drawn with radius 5.
            if (Math.Min(area.Width, area.Height) / 2 < radius)
            {
                radius = Math.Min(area.Width, area.Height) / 2;
            }

            Vector vectorX = new Vector(radius, 0);
            Vector vectorY = new Vector(0, radius);

            // Each corner gets as many line pieces as the radius truncated to an integer, so 12.7
            // gives 12. Below 2 the loops add nothing and each corner becomes one straight
            // diagonal. A radius of 0 gives square corners.
            int numPoints = (int)radius;

            PathFigure path = new PathFigure();
            // The outline runs up the left edge, along the top, down the right side and back along
            // the bottom. Each corner is sampled between two straight edges.
            path.StartPoint = area.BottomLeft - vectorY;
            path.Segments.Add(new LineSegment(area.TopLeft + vectorY, true));

            for (int i = 1; i < numPoints; i++)
            {
                // The control points sit halfway between each tangent point and the corner. The
                // curve therefore bends towards the corner without reaching it.
                Point pt = PointInBezierCurve(
                        (double)i / (double)numPoints,
                        area.TopLeft + vectorY,
                        area.TopLeft + vectorY / 2,
                        area.TopLeft + vectorX / 2,
                        area.TopLeft + vectorX
                        );

                path.Segments.Add(new LineSegment(pt, true));
            }
            // The corner's end point is added separately because the loop stops before f reaches
            // 1.
            path.Segments.Add(new LineSegment(area.TopLeft + vectorX, true));

            path.Segments.Add(new LineSegment(area.TopRight - vectorX, true));

            for (int i = 1; i < numPoints; i++)
            {
                Point pt = PointInBezierCurve(
                        (double)i / (double)numPoints,
                        area.TopRight - vectorX,
                        area.TopRight - vectorX / 2,
                        area.TopRight + vectorY / 2,
                        area.TopRight + vectorY
                        );

                path.Segments.Add(new LineSegment(pt, true));
            }
            path.Segments.Add(new LineSegment(area.TopRight + vectorY, true));

            path.Segments.Add(new LineSegment(area.BottomRight - vectorY, true));

            for (int i = 1; i < numPoints; i++)
            {
                Point pt = PointInBezierCurve(
                        (double)i / (double)numPoints,
                        area.BottomRight - vectorY,
                        area.BottomRight - vectorY / 2,
                        area.BottomRight - vectorX / 2,
                        area.BottomRight - vectorX
                        );

                path.Segments.Add(new LineSegment(pt, true));
            }
            path.Segments.Add(new LineSegment(area.BottomRight - vectorX, true));

            path.Segments.Add(new LineSegment(area.BottomLeft + vectorX, true));

            for (int i = 1; i < numPoints; i++)
            {
                Point pt = PointInBezierCurve(
                        (double)i / (double)numPoints,
                        area.BottomLeft + vectorX,
                        area.BottomLeft + vectorX / 2,
                        area.BottomLeft - vectorY / 2,
                        area.BottomLeft - vectorY
                        );

                path.Segments.Add(new LineSegment(pt, true));
            }
            // This last segment ends at StartPoint, so the outline is complete without setting
            // IsClosed.
            path.Segments.Add(new LineSegment(area.BottomLeft - vectorY, true));

            PathGeometry geometry = new PathGeometry(new PathFigure[] { path });
            dc.DrawGeometry(brush, pen, geometry);
        }

        #endregion Drawing utils

        #region Bitmaps and bitmap conversions

        /// <summary>
        /// Copies the given bitmapSource by writing it to RAM and back.
        /// </summary>
        public static BitmapSource CopyBitmapSource(BitmapSource bitmapSource)
        {
            // The PNG round trip yields a new frozen bitmap that no longer depends on the source's
            // stream or URI.
            using (var memoryStream = EncodeToPngStream(bitmapSource))
            {
                return DecodeFromStream(memoryStream);
            }
        }

        /// <summary>
        /// Copies the given bitmap by writing it to RAM and back.
        /// </summary>
        public static Bitmap CopyBitmap(Bitmap bitmap)
        {
            return BitmapFromBitmapSource(CreateBitmapSourceFromBitmap(bitmap));
        }

        /// <summary>
        /// Creates a Bitmap from a BitmapSource.
        /// </summary>
        /// <param name="source">The BitmapSource that should be converted into a Bitmap.</param>   
        public static Bitmap BitmapFromBitmapSource(BitmapSource source)
        {
            System.Drawing.Imaging.PixelFormat pixelFormat;
            // Only 32 and 24 bits per pixel map to a GDI+ format. Anything else, such as an 8-bit
            // indexed source, returns null. 32-bit sources are first brought to Pbgra32, the
            // layout of premultiplied ARGB.
            if (source.Format.BitsPerPixel == 32 && source.Format != PixelFormats.Pbgra32)
                source = new FormatConvertedBitmap(source, PixelFormats.Pbgra32, null, 0);
            if (source.Format.BitsPerPixel == 32)
                pixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
            else if (source.Format.BitsPerPixel == 24)
                pixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            else return null;
            Bitmap bitmap = new Bitmap(source.PixelWidth, source.PixelHeight, pixelFormat);
            // The locked stride sets both the buffer size and the row pitch, so rows land padded
            // the way GDI+ lays them out. For example, a 24 bpp row three pixels wide is 9 bytes
            // padded to 12.
            BitmapData bitmapData = bitmap.LockBits(
                    new Rectangle(System.Drawing.Point.Empty, bitmap.Size),
                    ImageLockMode.WriteOnly, pixelFormat);
            source.CopyPixels(
                    Int32Rect.Empty,
                    bitmapData.Scan0,
                    bitmapData.Height * bitmapData.Stride,
                    bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// Converts a BitmapSource to a corresponding Bitmap.
        /// </summary>
        /// <param name="source">BitmapSource to be converted.</param>
        public static Bitmap CreateBitmapFromBitmapSource(BitmapSource source)
        {
            if (source == null)
                return null;
            // The bitmap is always 32 bpp premultiplied ARGB, so the source is first brought to
            // Pbgra32 to make the bytes CopyPixels writes match that layout.
            if (source.Format != PixelFormats.Pbgra32)
                source = new FormatConvertedBitmap(source, PixelFormats.Pbgra32, null, 0);
            Bitmap bitmap = new Bitmap(
                            source.PixelWidth,
                            source.PixelHeight,
                            System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            BitmapData data = bitmap.LockBits(
                    new Rectangle(System.Drawing.Point.Empty, bitmap.Size),
                    ImageLockMode.WriteOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            source.CopyPixels(
                Int32Rect.Empty,
                data.Scan0,
                data.Height * data.Stride,
                data.Stride);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// Converts a Bitmap into a BitmapSource.
        /// </summary>
        public static BitmapSource CreateBitmapSourceFromBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap");
            }

            // Serializes conversions of the same Bitmap made through this method, since one GDI+
            // image must not be used by two threads at once.
            lock (bitmap)
            {
                IntPtr hBitmap = IntPtr.Zero;

                try
                {
                    hBitmap = bitmap.GetHbitmap();

                    // The pixels are copied out of the handle, so the finally block can delete it
                    // straight away. Any failure returns null; only a null argument throws.
                    return Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                catch
                {
                    return null;
                }
                finally
                {
                    if (hBitmap != IntPtr.Zero)
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }
        }

        /// <summary>
        /// Gets pixels from given bitmap.
        /// The color format of the returned pixels is always Color type [Argb], since it is
        /// the preferred color format in WPF Projects.
        /// </summary>
        public static Color[,] GetPixels(BitmapSource bmp, Rect rect)
        {
            // Rect values are truncated to integers. For example, rect (2,3,4,5) gives a 4x5 array
            // whose [0,0] entry is image pixel (2,3).
            int stride;
            byte[] pixels;
            int y;
            int x;

            int X = (int)rect.X;
            int Y = (int)rect.Y;
            int Width = (int)rect.Width;
            int Height = (int)rect.Height;

            Color[,] pixelColors;

            int endX = X + Width;
            int endY = Y + Height;

            // Converting to Bgra32 fixes the B, G, R, A byte order that the loop below reads.
            if (bmp.Format != PixelFormats.Bgra32)
                bmp = new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0);

            pixels = new byte[bmp.PixelWidth * bmp.PixelHeight * 4];
            // A stride of Width * 4 packs the requested rows back to back from index 0. The
            // running index can therefore walk the region without skipping bytes.
            bmp.CopyPixels(new Int32Rect(X, Y, Width, Height), pixels, Width * 4, 0);

            pixelColors = new Color[Width, Height];
            stride = 0;
            for (y = Y; y < endY; y++)
            {
                for (x = X; x < endX; x++)
                {
                    Color color = new Color()
                    {
                        B = pixels[stride++],
                        G = pixels[stride++],
                        R = pixels[stride++],
                        A = pixels[stride++]
                    };
                    pixelColors[x - X, y - Y] = color;
                }
            }
            return pixelColors;
        }

        /// <summary>
        /// Gets pixels from given bitmap.
        /// The color format of the returned pixels is always Color type [Argb], since it is
        /// the preferred color format in WPF Projects.
        /// </summary>
        public static Color[,] BitmapToPixels(BitmapSource bmp)
        {
            // The rectangle covers the whole image in pixels.
            return GetPixels(bmp, new Rect() { X = 0, Y = 0, Width = bmp.PixelWidth, Height = bmp.PixelHeight });
        }

        /// <summary>
        /// Converts given byteArray into a bitmapImage.
        /// </summary>
        public static BitmapImage PixelsToBitmapImage(byte[] pixels, int width, int height)
        {
            // The bytes are decoded as an encoded image file such as PNG, not as raw pixels.
            // DecodePixelWidth scales the result to width and keeps the aspect ratio. Decoding
            // errors return null.
            if (pixels == null)
            {
                return null;
            }

            try
            {
                MemoryStream pixelStream = new MemoryStream(pixels);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = pixelStream;
                image.DecodePixelWidth = width;
                image.EndInit();
                return image;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts given byteArray into a BitmapSource.
        /// </summary>
        public static BitmapSource PixelsToBitmapSource(byte[] pixels, int width, int height)
        {
            // pixels must hold width * height * 4 bytes as unpadded B, G, R, A rows; for example,
            // 10x2 needs 80 bytes. At 96 dpi one pixel equals one device-independent unit.
            PixelFormat pixelFormat = PixelFormats.Bgra32;

            WriteableBitmap writeableBitmap =
                new WriteableBitmap(width, height, 96, 96, pixelFormat, null);

            writeableBitmap.WritePixels(
                /*sourceRect:*/new Int32Rect(0, 0, width, height), pixels,
                /*stride:*/width * 4, /*pixel at index 0*/0);

            return writeableBitmap;
        }

        /// <summary>
        /// Converts given color[width,height]-array into a BitmapSource.
        /// </summary>
        public static BitmapSource PixelsToBitmapSource(Color[,] pixels)
        {
            // The first index is x (width) and the second is y. Rows are written top to bottom,
            // with each pixel as B, G, R, A to match Bgra32.
            int width = pixels.GetLength(0);
            int height = pixels.GetLength(1);

            PixelFormat pixelFormat = PixelFormats.Bgra32;

            byte[] bitPixels = new byte[width * height * 4];

            int i = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color color = pixels[x, y];

                    bitPixels[i++] = color.B;
                    bitPixels[i++] = color.G;
                    bitPixels[i++] = color.R;
                    bitPixels[i++] = color.A;
                }
            }

            WriteableBitmap writeableBitmap =
                new WriteableBitmap(width, height, 96, 96, pixelFormat, null);

            writeableBitmap.WritePixels(
                /*sourceRect:*/new Int32Rect(0, 0, width, height),
                            bitPixels,
                /*stride:*/   width * 4,
                /*pixel at index 0*/0);

            return writeableBitmap;
        }

        /// <summary>
        /// Converts given color[width,height]-array into a BitmapSource.
        /// </summary>
        public static BitmapSource PixelsToBitmapSource(ColorRGBW[,] pixels)
        {
            // The first index is x and the second is y. Only the B, G, R and A fields of each
            // ColorRGBW are written.
            int width = pixels.GetLength(0);
            int height = pixels.GetLength(1);

            PixelFormat pixelFormat = PixelFormats.Bgra32;

            byte[] bitPixels = new byte[width * height * 4];

            int i = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    ColorRGBW color = pixels[x, y];

                    bitPixels[i++] = color.B;
                    bitPixels[i++] = color.G;
                    bitPixels[i++] = color.R;
                    bitPixels[i++] = color.A;
                }
            }

            WriteableBitmap writeableBitmap =
                new WriteableBitmap(width, height, 96, 96, pixelFormat, null);

            writeableBitmap.WritePixels(
                /*sourceRect:*/new Int32Rect(0, 0, width, height),
                            bitPixels,
                /*stride:*/   width * 4,
                /*pixel at index 0*/0);

            return writeableBitmap;
        }

        public static bool WriteToFile(string path, BitmapSource bitmapSource)
        {
            string p = path;
            try
            {
                // FileMode.Create overwrites an existing file. On any failure the file at path is
                // deleted and false is returned, so no partial PNG is left behind.
                using (FileStream fileStream = new FileStream(p, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    // The frame encoded is a re-rendered Pbgra32 copy at 96 dpi, not the source
                    // itself.
                    BitmapFrame frame = CreateCopyImageSource(bitmapSource);
                    encoder.Frames.Add(frame);
                    encoder.Save(fileStream);
                }
                return true; // we saved successfully
            }
            catch
            {
                File.Delete(p);
                return false; // failed!
            }
        }

        public static BitmapSource ReadFromFile(string path)
        {
            string p = path;


            try
            {
                FileStream stream = new FileStream(p, FileMode.Open, FileAccess.Read);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                // The copy is made before the stream is closed. Because the copy is decoded with
                // OnLoad, it stays valid afterwards.
                BitmapSource loadSource = CopyBitmapSource(bitmapImage);
                stream.Close();
                return loadSource;
            }
            catch
            {
                return null;
            }
        }
        #endregion Bitmaps and bitmap conversions

        /// <summary>
        /// The position is relative to the control and the edges are inclusive. Only the bounds are
        /// tested, so a point over an element covering the control also counts.
        /// </summary>
        public static bool IsMouseOnUC(Control uc)
        {
            if (uc == null)
            {
                return false;
            }

            Point p = Mouse.GetPosition(uc);
            return (0 <= p.X) && (p.X <= uc.ActualWidth) && (0 <= p.Y) && (p.Y <= uc.ActualHeight);
        }

        /// <summary>
        /// Determines if the method was called in another thread.
        /// Useful when combining windows and timer threads...
        /// </summary>
        private static bool CalledInAnotherThread() => (Dispatcher.CurrentDispatcher != Application.Current.Dispatcher);

        private static BitmapSource DecodeFromStream(Stream stream)
        {
            // Single() requires exactly one frame, and the PNG from EncodeToPngStream has one.
            // OnLoad reads the whole stream now so the caller may dispose it. PreservePixelFormat
            // keeps the source's format.
            WriteableBitmap bitmap = new WriteableBitmap(BitmapDecoder.Create(
                    stream,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad).Frames.Single());
            // A frozen bitmap is read-only and can be used from threads other than the one that
            // created it.
            bitmap.Freeze();
            return bitmap;
        }

        private static MemoryStream EncodeToPngStream(BitmapSource bitmapSource)
        {
            var bitmapEncoder = new PngBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            var memoryStream = new MemoryStream();
            bitmapEncoder.Save(memoryStream);
            // Rewinds the stream so the decoder reads from the start, not from where the encoder
            // stopped.
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }

        /// <summary>
        /// Copies any given RenderTarget to the returned BitmapFrame.
        /// Throws all possible kinds of exceptions!
        /// </summary>
        public static BitmapFrame CreateCopyImageSource(ImageSource renderImage)
        {
            // Draw a copy of the RenderTargetBitmap to get it into a format
            // that allows saving
            var copyVisual = new DrawingVisual();
            // Width and Height are in device-independent units. For a WriteableBitmap the pixel
            // size is used instead, so a 200-pixel-wide bitmap at 192 dpi (Width 100) keeps its
            // 200 pixels.
            int width = (int)Math.Floor(renderImage.Width);
            int height = (int)Math.Floor(renderImage.Height);
            if (renderImage is WriteableBitmap)
            {
                var writeableBitmap = (WriteableBitmap)renderImage;
                width = writeableBitmap.PixelWidth;
                height = writeableBitmap.PixelHeight;
            }
            using (DrawingContext dc = copyVisual.RenderOpen())
            {
                var rect = new Rect(0, 0, width, height);
                dc.DrawRectangle(Brushes.Transparent, null, rect); // white would create a background!!
                dc.DrawImage(renderImage, rect);
            }
            // At 96 dpi one unit is one pixel, so the result is exactly width x height pixels.
            RenderTargetBitmap copyBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            copyBitmap.Render(copyVisual);
            return BitmapFrame.Create(copyBitmap);
        }

        #region Pixel related utils

        /// <summary>
        /// Negating PointFromScreen(0,0) gives the control's screen position. For example, a
        /// control at x 300 and 200 wide, with a window 100 wide, gives 300 + 100 - 50 = 350.
        /// </summary>
        public static double AdjustWindowLeftToControl(Window window, System.Windows.Controls.Control control)
            => -control.PointFromScreen(new Point(0, 0)).X + control.ActualWidth / 2 - window.Width / 2;

        public static double AdjustWindowTopToControl(Window window, System.Windows.Controls.Control control)
            => -control.PointFromScreen(new Point(0, 0)).Y + control.ActualHeight / 2 - window.Height / 2;

        /// <summary>
        /// Sets "window.Left" value, making sure that the value stays within bounds of the screen width.
        /// Fixes possible exceptions thrown, otherwise window.Left is adjusted properly.
        /// Throws no possible exceptions, whatsoever.
        /// This way, we can for example prevent an undesired locking up of the possible window's possessions
        /// the user has obtained during application's runtime.
        /// Returns the final adjusted value of window.Left.
        /// </summary>
        public static double AdjustWindowLeftToScreen(Window window)
        {
            if (window.Left < 0)
                window.Left = 0;

            // This check runs after the left-edge one. A window wider than the primary screen
            // therefore ends with a negative Left. Only the primary screen is considered.
            if (SystemParameters.PrimaryScreenWidth < window.Left + window.Width)
                window.Left = SystemParameters.PrimaryScreenWidth - window.Width;

            return window.Left;
        }

        /// <summary>
        /// Sets "window.Top" value, making sure that the value stays within bounds of the screen height.
        /// Fixes possible exceptions thrown, otherwise window.Top is adjusted properly.
        /// Throws no possible exceptions, whatsoever.
        /// This way, we can for example prevent an undesired locking up of the possible window's possessions
        /// the user has obtained during application's runtime.
        /// Returns the final adjusted value of window.Top.
        /// </summary>
        public static double AdjustWindowTopToScreen(Window window)
        {
            if (window.Top < 0)
                window.Top = 0;

            // This check runs after the top-edge one, so a window taller than the primary screen
            // ends with a negative Top.
            if (SystemParameters.PrimaryScreenHeight < window.Top + window.Height)
                window.Top = SystemParameters.PrimaryScreenHeight - window.Height;

            return window.Top;
        }

        #endregion Pixel related utils
        public static System.Drawing.Image ResizeImage(int newSize, System.Drawing.Image originalImage)
        {
            if (originalImage.Width <= newSize)
                newSize = originalImage.Width;

            // For a landscape image wider than newSize, the width becomes newSize and the height
            // scales with integer division, e.g. 800x600 with 400 gives 400x300.
            int scaleHeight = originalImage.Height * newSize / originalImage.Width;
            if (scaleHeight > newSize)
            {
                scaleHeight = newSize;
                newSize = originalImage.Width * newSize / originalImage.Height;
            }
            return originalImage.GetThumbnailImage(newSize, scaleHeight, null, IntPtr.Zero);
        }

        /// <summary>
        /// Finds the closest parent of the given element that is of type T.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            // The search starts at the parent, so element itself is never returned, even when it
            // is a T.
            var parent = GetParentObject(element);
            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = GetParentObject(parent);
            }

            return null;
        }

        /// <summary>
        /// child itself does not count. With a null visualParent, any non-null child returns true
        /// once the walk runs out of parents.
        /// </summary>
        public static bool HasParent(DependencyObject child, DependencyObject visualParent)
        {
            var current = child;
            while (current != null)
            {
                var parent = GetParentObject(current);
                if (parent == visualParent)
                {
                    return true;
                }

                current = parent;
            }

            return false;
        }

        /// <summary>
        /// Searches for certain child object parent.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth-first in child order: a non-matching child's whole subtree is searched before
            // its next sibling. parent itself is never tested.
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if ((child as T) == null)
                {
                    foundChild = FindChild<T>(child);
                    if (foundChild != null)
                    {
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Searches for certain object's child with a certain name.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // A child of type T is not searched further, so a T with a different name ends
                // that branch, even if a matching T lies inside it.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        #region Creating a rectangle using given two points
        /// <summary>
        /// The corners may be given in any order; width and height are never negative. For example,
        /// (5,1) and (2,4) give X 2, Y 1, width 3, height 3.
        /// </summary>
        public static Rect PointsToRect(Point pt1, Point pt2)
        {
            Rect myRect = new Rect();
            if (pt1.X < pt2.X)
            {
                myRect.X = pt1.X;
                myRect.Width = pt2.X - pt1.X;
            }
            else
            {
                myRect.X = pt2.X;
                myRect.Width = pt1.X - pt2.X;
            }
            if (pt1.Y < pt2.Y)
            {
                myRect.Y = pt1.Y;
                myRect.Height = pt2.Y - pt1.Y;
            }
            else
            {
                myRect.Y = pt2.Y;
                myRect.Height = pt1.Y - pt2.Y;
            }
            return myRect;
        }
        #endregion Creating a rectangle using given two points

        /// <summary>
        /// Content elements such as Run are not visuals, and VisualTreeHelper.GetParent throws for
        /// them. Their content parent, or else their logical parent, is used instead.
        /// </summary>
        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            ContentElement contentElement = child as ContentElement;

            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            return VisualTreeHelper.GetParent(child);
        }
    }
}
