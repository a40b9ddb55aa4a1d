/*
 * Static helpers for the WinForms views: drawing an LFrame's points into a rectangle, turning two
 * corners into a normalized rectangle, building rounded-rectangle paths, keeping a window on its
 * screen, creating a font with a fallback, and detecting designer or debugger runs. The helpers
 * share no state, so each can be called on its own.
 */
using ValneVio.Laser;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;


namespace ValneVio.GUIUtils
{
    public class Utils
    {
        /// <summary>
        /// Values are standard Win32 window message identifiers as they appear in Message.Msg.
        /// </summary>
        public enum Win32Messages
        {
            WM_KEYDOWN = 0x100,
            WM_LBUTTONDOWN = 0x201,
            WM_LBUTTONUP = 0x202,
            WM_MOUSEMOVE = 0x200,
            WM_MOUSEWHEEL = 0x20A,
            WM_RBUTTONDOWN = 0x204,
            WM_RBUTTONUP = 0x205,
            WM_SYSKEYDOWN = 0x104
        }

        public const float Epsilon = 0.0001f;

        public Utils()
        {
        }

        /// <summary>
        /// Draws each lit point as a line from the previous point in that point's color. Point
        /// coordinates spanning about -32768 to 32767 are scaled across the rectangle, with y
        /// flipped so larger y is higher. Returns false without drawing when the frame or the
        /// graphics is null.
        /// </summary>
        public static bool DrawLFrameToRect(LFrame frame, Graphics memGraphics, Rectangle drawTo, float penWidth = 1f)
        {
            if (frame == null || memGraphics == null)
                return false;

            LPoint[] points = frame.Points;
            int lastX;
            int lastY;
            int x = 0;
            int y = 0;

            lastX = 0;
            lastY = 0;

            var pen = new Pen(Color.Black, penWidth);

            for (int i = 0; i < points.Length; i++)
            {
                if (x < -65536000 || x > 65536000 || y < -65536000 || y > 65536000 || lastX < -65536000 || lastX > 65536000 ||
                    lastY < -65536000 || lastY > 65536000)
                {
                    lastX = x;
                    lastY = y;
                    continue;
                }

                // A coordinate of -32768 maps to drawTo.X and 32767 maps to drawTo.X + Width - 1.
                // For a 101 pixel wide rectangle, x 0 gives (0 + 32768) / 65535 * 100 = 50.
                x = drawTo.X + (int)((points[i].x + 32768f) / 65535.0f * (drawTo.Width - 1));
                y = drawTo.Y + (int)((-points[i].y + 32768f) / 65535.0f * (drawTo.Height - 1));

                // The first point, and any point whose color components are all zero, only move
                // the pen position, so black points act as unlit travel between strokes.
                if (i != 0 && (points[i].r != 0 || points[i].g != 0 || points[i].b != 0))
                {
                    pen.Color = Color.FromArgb(points[i].r, points[i].g, points[i].b);

                    // When two points map to the same pixel, a one-pixel line to the left is drawn
                    // instead so the point still shows as a dot.
                    if (lastX != x || lastY != y)
                        memGraphics.DrawLine(pen, lastX, lastY, x, y);
                    else
                        memGraphics.DrawLine(pen, lastX, lastY, lastX - 1, lastY);
                }

                lastX = x;
                lastY = y;
            }

            return true;
        }

        /// <summary>
        /// Orders the two corners so the rectangle always has non-negative width and height: (5, 8)
        /// and (2, 3) give X 2, Y 3, width 3, height 5.
        /// </summary>
        public static RectangleF PointsToRectF(PointF pt1, PointF pt2)
        {
            RectangleF rct = new RectangleF();
            if (pt1.X < pt2.X)
            {
                rct.X = pt1.X;
                rct.Width = pt2.X - pt1.X;
            }
            else
            {
                rct.X = pt2.X;
                rct.Width = pt1.X - pt2.X;
            }

            if (pt1.Y < pt2.Y)
            {
                rct.Y = pt1.Y;
                rct.Height = pt2.Y - pt1.Y;
            }
            else
            {
                rct.Y = pt2.Y;
                rct.Height = pt1.Y - pt2.Y;
            }

            return rct;
        }

        /// <summary>
        /// Same corner ordering as PointsToRectF, for integer points.
        /// </summary>
        public static Rectangle PointsToRect(Point pt1, Point pt2)
        {
            Rectangle rct = new Rectangle();
            if (pt1.X < pt2.X)
            {
                rct.X = pt1.X;
                rct.Width = pt2.X - pt1.X;
            }
            else
            {
                rct.X = pt2.X;
                rct.Width = pt1.X - pt2.X;
            }

            if (pt1.Y < pt2.Y)
            {
                rct.Y = pt1.Y;
                rct.Height = pt2.Y - pt1.Y;
            }
            else
            {
                rct.Y = pt2.Y;
                rct.Height = pt1.Y - pt2.Y;
            }

            return rct;
        }

        /// <summary> Creates the GraphicsPath object of a given round rectangle. </summary>
        /// <param name="r"> the given rectangle. </param>
        /// <param name="radius"> the rounding radius. </param>
        /// <returns> the round rectangle object. </returns>
        public static GraphicsPath GetRoundRectPath(Rectangle r, float radius)
        {
            return GetRoundRectPath(r.X, r.Y, r.Width, r.Height, radius);
        }

        /// <summary> Creates the GraphicsPath object of a given round rectangle. </summary>
        /// <param name="r"> the given rectangle. </param>
        /// <param name="radius"> the rounding radius. </param>
        /// <returns> the round rectangle object. </returns>
        public static GraphicsPath GetRoundRectPath(RectangleF r, float radius)
        {
            return GetRoundRectPath(r.X, r.Y, r.Width, r.Height, radius);
        }

        /// <summary> Creates the GraphicsPath object of a given round rectangle. </summary>
        /// <param name="x"> the x-coordinate of the starting point. </param>
        /// <param name="y"> the y-coordinate of the starting point. </param>
        /// <param name="width"> the width of the rectangle. </param>
        /// <param name="height"> the height of the rectangle. </param>
        /// <param name="radius"> the roundness radius. </param>
        /// <returns> the round rectangle object. </returns>
        public static GraphicsPath GetRoundRectPath(float x, float y, float width, float height, float radius)
        {
            // The path runs clockwise from the top edge. Each corner arc sits in a square of side
            // 2 * radius, starting at 270 degrees for the top-right corner and stepping 90 degrees
            // per corner, and CloseFigure joins the last arc back to the first line.
            GraphicsPath gp = new GraphicsPath();

            gp.AddLine(x + radius, y, x + width - radius * 2, y);
            gp.AddArc(x + width - radius * 2, y, radius * 2, radius * 2, 270, 90);
            gp.AddLine(x + width, y + radius, x + width, y + height - radius * 2);
            gp.AddArc(x + width - radius * 2, y + height - radius * 2, radius * 2, radius * 2, 0, 90);
            gp.AddLine(x + width - radius * 2, y + height, x + radius, y + height);
            gp.AddArc(x, y + height - radius * 2, radius * 2, radius * 2, 90, 90);
            gp.AddLine(x, y + height - radius * 2, x, y + radius);
            gp.AddArc(x, y, radius * 2, radius * 2, 180, 90);
            gp.CloseFigure();

            return gp;
        }

        public static RectangleF ConverRectangle(Rectangle r)
        {
            return new RectangleF(r.X, r.Y, r.Width, r.Height);
        }


        /// <summary>
        /// Finds the first screen whose bounds contain desiredPos and moves the position left or up
        /// just enough that the window ends a margin short of that screen's right or bottom edge.
        /// It never moves right or down, and a position on no screen comes back unchanged. On a
        /// 1920 wide screen at 0, a 400 wide window at X 1700 with margin 50 moves to X 1470.
        /// </summary>
        public static Point FitWindowToScreen(Point desiredPos, Size windowSize, int rightMargin = 50, int bottomMargin = 50)
        {
            Point location = desiredPos;
            foreach (Screen s in Screen.AllScreens)
            {
                Rectangle rect = s.Bounds;
                if (rect.Contains(location))
                {
                    if (location.X + windowSize.Width > s.Bounds.Right - rightMargin) location.X = s.Bounds.Right - rightMargin - windowSize.Width;
                    if (location.Y + windowSize.Height > s.Bounds.Bottom - bottomMargin) location.Y = s.Bounds.Bottom - bottomMargin - windowSize.Height;
                    break;
                }
            }
            return location;
        }

        /// <summary>
        /// Uses a fixed bold family at the given size, through the fallback of the overload below.
        /// </summary>
        public static Font GetSafeFont(float size)
        {
            return GetSafeFont(size, "VRCaptchaart", FontStyle.Bold);
        }

        /// <summary>
        /// Constructing the FontFamily throws ArgumentException when the family is not installed.
        /// In that case a regular Arial of the same size is returned and the requested style is
        /// dropped.
        /// </summary>
        public static Font GetSafeFont(float size, string fontFamily, FontStyle style)
        {
            try
            {
                return new Font(new FontFamily(fontFamily), size, style);
            }
            catch (ArgumentException)
            {
                return new Font("Arial", size);
            }
        }

        public static bool IsInDesignMode
        {
            get
            {
                // True at design time, whenever any debugger is attached, or when the current
                // process name contains devenv in any letter case.
                bool isInDesignMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime || Debugger.IsAttached;
                if (!isInDesignMode)
                {
                    using (Process curProcess = Process.GetCurrentProcess())
                    {
                        isInDesignMode = curProcess.ProcessName.ToLowerInvariant().Contains("devenv");
                    }
                }

                return isInDesignMode;
            }
        }
    }
}
