/*
 * Scene that samples colors from the screen for each mapped point. A static constructor chooses
 * one shared capturer, preferring ScreenCapturer3 and falling back to GDI, or none. Render has the
 * capturer call ParseBitmapFunc with the frame. That method fits the frame into the unit mapping
 * space keeping its aspect, and RenderPoint averages each point's neighborhood with a Gaussian
 * mask into its color. Render then applies video adjustments to each curve segment: per segment
 * when an entry matches its address, otherwise the scene-wide settings.
 */
using Reactivo.Data.Frames;
using Reactivo.Data.IniFileItems;
using Reactivo.Data.Scenes;
using ValneVio.Mathematics;
using ValneVio.WPF;
using ValneVio.Xml;
using System.Drawing;
using System.Windows;
using Color = ValneVio.Performance.ColorRGBW;
using System.Runtime.CompilerServices;
using ValneVio.SystemUtils;
using System.Collections.Generic;
using System.Linq;

namespace Reactivo.Data.Scenes.Grabber
{
    class SceneGrabber : Scene
    {
        /// <summary>
        /// Shared by every instance; null when both capturers failed, which makes Render do
        /// nothing.
        /// </summary>
        private static IScreenCapturer screenCapturer;
        static SceneGrabber()
        {
            screenCapturer = new ScreenCapturer3();
            if (!screenCapturer.Init())
            {
                EZLogger.Error("Failed to launch hardware grabber! Using GDI.");
                screenCapturer = new ScreenCapturerGDI();
                if(!screenCapturer.Init())
                {
                    EZLogger.Error("Failed to launch GDI grabber!");
                    screenCapturer = null;
                }
            }
        }

        [XmlStclSerialized(SaveName = "GrabRect")]
        private Rect grabRect = new Rect(0, 0, 1, 1);

        [XmlStclSerialized(SaveName = "VA")]
        private VideoAdjustments va = new VideoAdjustments();

        [XmlStclSerialized(SaveName = "SegVA")]
        private List<SegmentVideoAdjustments> segmentAdjustments = new List<SegmentVideoAdjustments>();

        public SceneGrabber()
        {
            var programItems = AppServices.GetIniItems().GetItem<ProgramIniItems>();
        }

        public static void CloseAllGrabbers()
        {
            // Closes the shared capturer for all scenes at once.
            screenCapturer?.Close();
        }

        public VideoAdjustments Adjustments
        {
            get
            {
                return va;
            }
            set
            {
                va = value;
            }
        }

        public List<SegmentVideoAdjustments> SegmentAdjustments
        {
            get
            {
                return segmentAdjustments;
            }
        }

        /// <summary>
        /// When set, Render samples this bitmap through a one-off GDI capturer instead of the
        /// screen.
        /// </summary>
        public Bitmap CustomGrabbedBitmap
        {
            get; set;
        }

        public override void DisplaySettings(DisplaySettingsContext dsc)
        {
            bool okResult = true;
            GrabberWindow win = new GrabberWindow { SG = this };
            win.Owner = dsc.ParentWindow;
            win.Changed = dsc.SceneChanged;
            // Any result but true, including a closed window, asks the caller to revert;
            // adjustments were already pushed live by the window.
            if (win.ShowDialog() != okResult)
            {
                dsc.RevertToPreviousScene = true;
            }
        }

        private IFrameSource currentRContext;

        public override void Render(IFrameSource rsc)
        {
            if(screenCapturer == null)
            {
                return;
            }

            IScreenCapturer ic = screenCapturer;
            
            
            Bitmap cb = CustomGrabbedBitmap;
            if (cb != null)
            {
                ic = new ScreenCapturerGDI { CustomBitmap = cb };
            }

            // Kept for ParseBitmapFunc, which reads the frame points through it.
            currentRContext = rsc;
            ic.MakeScreenshot(ParseBitmapFunc);
            // Cleared so the next frame computes the mapping from its own size.
            bitmapRectInMapping = null;

            System.Array.ForEach(rsc.GetFrame().Frames, frm =>
            {
                (frm as DeviceFrame).Curves.ForEach(c =>
                {
                    for (int i = 0; i< c.Segments.Count;i++)
                    {
                        SegmentAddress sa = new SegmentAddress(c.CurveID, i);
                        // The last segment, where one stands before it, looks up the previous index,
                        // e.g. with 3 segments, segments 1 and 2 both use index 1's adjustments.
                        if(i > 0 && i == c.Segments.Count - 1)
                        {
                            sa.SegmentIndex--;
                        }
                        // The first matching entry wins; without one the scene-wide adjustments
                        // apply.
                        var theseAdjustments = segmentAdjustments.FirstOrDefault(adj => SegmentAddress.Compare(adj.Address, sa));
                        VideoAdjustments toApply = va;
                        if(theseAdjustments != null)
                        {
                            toApply = theseAdjustments.VidAdj;
                        }

                        toApply.Apply(c.Segments[i].Points);
                    }
                });
            });

        }

        /// <summary>
        /// Where the frame sits in the 0..1 mapping space; computed once per screenshot.
        /// </summary>
        Rect? bitmapRectInMapping;


        private void ParseBitmapFunc(GrabBitmapData data)
        {
            if (bitmapRectInMapping == null)
            {
                Rect r = new Rect();
                // Stretch image to fit (from program, not us)
                if (data.Width > data.Height)
                {
                    // A wider frame spans the full width and is centered vertically: 1920 × 1080
                    // gives delta 0.5625, Y 0.21875 and height 0.5625.
                    double delta = (double)data.Height / (double)data.Width;
                    r.X = 0;
                    r.Y = (1 - delta) / 2;
                    r.Width = 1;
                    r.Height = delta;
                }
                else
                {
                    double delta = (double)data.Width / (double)data.Height;
                    r.X = (1 - delta) / 2;
                    r.Y = 0;
                    r.Width = delta;
                    r.Height = 1;
                }
                bitmapRectInMapping = r;
            }

            // Every point of every device frame gets a color from this frame.
            System.Array.ForEach(currentRContext.GetFrame().Frames, frm =>
           {
               var pts = (frm as DeviceFrame).Points;
               for (int i = 0; i < pts.Count; i++)
               {
                   RenderPoint(pts[i], bitmapRectInMapping.Value, data);
               }
           });
        }

        GaussMask mask = new GaussMask();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RenderPoint(FramePoint pt, Rect bitmapRectInMapping, GrabBitmapData data)
        {
            // The mask is rebuilt only when a point's diameter or gradient differs from the cached
            // one, so consecutive points with equal settings reuse it.
            if (pt.PixelDiameter != mask.PixelSize || pt.Gradient != mask.Gradient)
            {
                mask.Init(pt.PixelDiameter, pt.Gradient);
            }

            int x, y;

            double xd = pt.Pos.X;
            double yd = pt.Pos.Y;
            // Points outside the frame's area keep their previous color.
            if (!MathUtils.IsInRange(xd, bitmapRectInMapping.X, bitmapRectInMapping.Right) ||
                !MathUtils.IsInRange(yd, bitmapRectInMapping.Y, bitmapRectInMapping.Bottom))
            {
                return;
            }
            // Converts to pixels: with the rect above, position (0.5, 0.5) stays (0.5, 0.5) in the
            // frame, which is pixel (960, 540) at 1920 × 1080.
            xd = (xd - bitmapRectInMapping.X) / bitmapRectInMapping.Width;
            yd = (yd - bitmapRectInMapping.Y) / bitmapRectInMapping.Height;
            int px = (int)(xd * data.Width);
            int py = (int)(yd * data.Height);

            // The mask is centered on the pixel; integer division makes an even size lean left and
            // up, e.g. size 4 spans px-2 to px+1.
            int radius = mask.PixelSize / 2;
            int startX = px - radius;
            int startY = py - radius;
            unsafe
            {
                byte* ptr = (byte*)data.Data;
                float r = 0, g = 0, b = 0, w = 0;
                for (y = 0; y < mask.PixelSize; y++)
                {
                    int yy = startY + y;
                    // Clamping repeats edge pixels where the mask runs past the frame, instead of
                    // reading outside the buffer.
                    MathUtils.PutToRange(ref yy, 0, data.Height - 1);
                    for (x = 0; x < mask.PixelSize; x++)
                    {
                        int xx = startX + x;
                        MathUtils.PutToRange(ref xx, 0, data.Width - 1);
                        // Four bytes per pixel, and rows are Stride bytes apart, which can exceed
                        // Width × 4.
                        byte* cptr = ptr + yy * data.Stride + 4 * xx;
                        // The weights sum to 1, so each channel total stays within 0..255 before
                        // the byte cast.
                        float ratio = mask.PixelRatio[x, y];

                        r += cptr[3] * ratio;
                        g += cptr[2] * ratio;
                        b += cptr[1] * ratio;
                        w += *cptr * ratio;
                    }
                }
                pt.Color = new Color((byte)g, (byte)b, (byte)w);
            }
        }

        public override Scene Clone()
        {
            // Copies deep where it matters: adjustments and each segment entry are cloned, Rect is
            // a value type, and the new scene builds its own mask.
            SceneGrabber sg = new SceneGrabber();
            sg.CopyBaseClassMembers(this);
            sg.grabRect = grabRect;
            sg.va = va.Clone();
            segmentAdjustments.ForEach(s => {
                sg.segmentAdjustments.Add(s.Clone());
            });
            return sg;
        }
    }
}
