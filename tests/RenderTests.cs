using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Reactivo.Data.Devices;
using Reactivo.Data.Frames;
using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.ColorScene;
using Reactivo.Data.Scenes.Grabber;
using ValneVio.Performance;
using Xunit;

public class RenderTests
{
    private class Source : IFrameSource
    {
        public RenderFrame Frame;
        public RenderFrame GetFrame() => Frame;
    }

    // A device with one stroke (curve 7) through the given x positions at y 0.5: a segment of `leds` LEDs per pair, then the end point's segment.
    private static Source Strip(int leds, int diameter, params double[] xs)
    {
        BezierCurve bc = new BezierCurve(7);
        foreach (double x in xs)
        {
            LedLine p = new LedLine(new System.Windows.Point(x, 0.5));
            p.SetLedCount(leds);
            p.SetPixelDiameter(diameter);
            p.SetGradient(0.03f);
            bc.GetPoints().Add(p);
        }
        ReactivoDevice dev = new ReactivoDevice();
        dev.BG.GetStrokes().Add(bc);
        return new Source { Frame = new RenderFrame { Frames = new[] { dev.ConvertToFrame() } } };
    }

    private static List<ColorRGBW> Colors(DFSegment s) => s.Points.Select(p => p.Color).ToList();

    [Fact]
    public void ColorScene_GivesEveryPointOfTheStripItsColour()
    {
        Source src = Strip(3, 1, 0.1, 0.5, 0.9);
        ColorRGBW c = new ColorRGBW(10, 20, 30, 40);
        new SColor { Color = c }.Render(src);
        Assert.Equal(7, src.Frame.Frames[0].Points.Count);
        Assert.All(src.Frame.Frames[0].Points, p => Assert.Equal(c, p.Color));
    }

    [Fact]
    public void GrabScene_SegmentAdjustmentChangesOnlyItsSegment()
    {
        Bitmap bmp = new Bitmap(10, 10);
        using (Graphics g = Graphics.FromImage(bmp))
            g.Clear(Color.FromArgb(200, 100, 50));
        Source src = Strip(2, 1, 0.2, 0.4, 0.6);
        SceneGrabber scene = new SceneGrabber { CustomGrabbedBitmap = bmp };
        scene.SegmentAdjustments.Add(new SegmentVideoAdjustments
        {
            Address = new SegmentAddress(7, 1),
            VidAdj = new VideoAdjustments { ApplyBrightness = true, Brightness = 0.5f }
        });
        scene.Render(src);
        List<DFSegment> segs = src.Frame.Frames[0].Curves[0].Segments;
        Assert.All(Colors(segs[0]), c => Assert.Equal(new ColorRGBW(200, 100, 50), c));
        // The end point belongs to the last segment.
        Assert.All(Colors(segs[1]).Concat(Colors(segs[2])), c => Assert.Equal(new ColorRGBW(100, 50, 25), c));
    }

    [Fact]
    public void GrabScene_NanoleafsOnlySegmentGetsTheAdjustmentStoredAtIndex0()
    {
        Bitmap bmp = new Bitmap(10, 10);
        using (Graphics g = Graphics.FromImage(bmp))
            g.Clear(Color.FromArgb(200, 100, 50));
        // The frame NanoleafDevice.ConvertToFrame builds: one curve, one segment of a point per panel, no closing segment.
        DFSegment seg = new DFSegment();
        seg.Points.Add(new FramePoint());
        seg.Points.Add(new FramePoint());
        DeviceFrame frame = new DeviceFrame(new Reactivo.Data.Devices.Nanoleaf.NanoleafDevice().ID);
        frame.Curves.Add(new DFCurve(42));
        frame.Curves[0].Segments.Add(seg);
        SceneGrabber scene = new SceneGrabber { CustomGrabbedBitmap = bmp };
        scene.SegmentAdjustments.Add(new SegmentVideoAdjustments
        {
            Address = new SegmentAddress(42, 0),
            VidAdj = new VideoAdjustments { ApplyBrightness = true, Brightness = 0.5f }
        });
        scene.Render(new Source { Frame = new RenderFrame { Frames = new[] { frame } } });
        Assert.All(Colors(seg), c => Assert.Equal(new ColorRGBW(100, 50, 25), c));
    }

    [Fact]
    public void GrabScene_SamplesTheScreenUnderEachLedThroughTheGaussMask()
    {
        // Where DXGI can't start, the scene grabs through GDI: the Xvfb screen, here red on the left half and blue on the right.
        using (Form form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, BackColor = Color.Blue })
        {
            form.Bounds = Screen.PrimaryScreen.Bounds;
            form.Controls.Add(new Panel { BackColor = Color.Red, Bounds = new Rectangle(0, 0, form.Width / 2, form.Height) });
            form.Show();
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Source src = Strip(1, 5, 0.25, 0.5, 0.75);
            new SceneGrabber().Render(src);
            List<FramePoint> pts = src.Frame.Frames[0].Points;
            // Float weights summing to a hair under 1 may truncate 255 to 254.
            Assert.True(pts[0].Color.R >= 254 && pts[0].Color.G == 0 && pts[0].Color.B == 0);
            // A 5x5 mask on the border: 2 red columns of weight e^(-4/1.5)+e^(-1/1.5), 3 blue ones adding 1 and e^(-1/1.5) again.
            Assert.InRange(pts[1].Color.R, 67, 69);
            Assert.InRange(pts[1].Color.B, 185, 187);
            Assert.Equal(0, pts[1].Color.G);
            Assert.Equal(new ColorRGBW(0, 0, 255), pts[2].Color);
        }
    }

    [Fact]
    public void Device_ListTextClosesEachBracket()
    {
        ReactivoDevice dev = new ReactivoDevice { Serial = 1234, Output = 2, UseRGBW = true };
        Assert.Equal("1234 (O: 2) (RGBW) (0)", dev.ToString());
    }

    private static ColorRGBW Adjust(VideoAdjustments va, byte r, byte g, byte b)
    {
        FramePoint p = new FramePoint { Color = new ColorRGBW(r, g, b) };
        va.Apply(new List<FramePoint> { p });
        return p.Color;
    }

    [Fact]
    public void VideoAdjustments_EachRuleChangesThePoints()
    {
        Assert.Equal(new ColorRGBW(255, 38, 0), Adjust(new VideoAdjustments { ApplyContrast = true, Contrast = 1f }, 200, 100, 50));
        // A quarter turn from red gives chartreuse.
        Assert.Equal(new ColorRGBW(127, 255, 0), Adjust(new VideoAdjustments { ApplyHue = true, Hue = 0.75f }, 255, 0, 0));
        Assert.Equal(new ColorRGBW(116, 116, 116), Adjust(new VideoAdjustments { ApplySaturation = true, Saturation = 0f }, 200, 100, 50));
        Assert.Equal(new ColorRGBW(100, 50, 25), Adjust(new VideoAdjustments { ApplyBrightness = true, Brightness = 0.5f }, 200, 100, 50));
        Assert.Equal(new ColorRGBW(100, 100, 0), Adjust(new VideoAdjustments { ApplyChannelIntensity = true, RCHI = 0.5f, BCHI = 0f }, 200, 100, 50));
    }
}
