/*
 * Paints editor feedback onto device frames. When activated, each Render can first replace all
 * point colours with a grabbed bitmap, then colours the persistent selection, then blends the
 * fading temporary selections and drops expired ones. A selection names universes, channels that
 * index curves, and secondary channels that index segments. The helpers resolve these against the
 * current frame and recolour the points of the chosen segments through a ChangeColorContext. The
 * temporary-selection list is locked both when adding and when rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Reactivo.Data.Frames;
using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.Grabber;
using ValneVio.Mathematics;
using ValneVio.Performance;
using ValneVio.SystemUtils;
using MathUtils = ValneVio.Mathematics.MathUtils;

namespace Reactivo.GUI.Settings
{
    class SettingsOverlayScene : Scene
    {
        public UniverseList Selection { get; set; }
        /// <summary>
        /// Defaults to red; with the default merge function it replaces the colour of every
        /// selected point.
        /// </summary>
        public ColorRGBW HighlighColor { get { return highlighColor; } set { highlighColor = value; } }
        /// <summary>
        /// Backed by a static field, so this flag is shared by every instance.
        /// </summary>
        public bool IsActivated { get { return highlightEnabled; } set { highlightEnabled = value; } }

        public override Scene Clone()
        {
            return new SettingsOverlayScene();
        }

        public void AddTemporarySelection(TemporarySelection ts)
        {
            lock(tempSelections)
                tempSelections.Add(ts);
        }

        public override void Render(IFrameSource rsc)
        {
            if(IsActivated == false)
                return;

            // Order matters: the bitmap step blacks out all points before drawing, and selections
            // are applied after it so they appear on top.
            ApplyBackgroundBitmap(rsc);
            ApplySelection(rsc);

            lock(tempSelections)
            {
                foreach(var s in tempSelections)
                {
                    // Age divided by expiration time, clamped to 0..1. A quarter of the way
                    // through gives alpha255 = 63, which AlphaMixColors turns into a colour about
                    // three quarters highlight.
                    float alpha = (float)s.LifetimeDuration / (float)s.ExpirationTime;
                    MathUtils.PutToRange(ref alpha, 0.0f, 1.0f);
                    byte alpha255 = (byte)(255.0f * alpha);

                    var chcc = new ChangeColorContext() { HighlightColor = new ColorRGBW(s.Color.R, s.Color.G, s.Color.B, s.Color.W, alpha255), MergeFunc = ChangeColorContext.AlphaMixColors };
                    foreach(var gis in s.Selection.GetUniverses())
                        HighlighAllSegments(gis, rsc, chcc);
                }

                // The index advances only when nothing was removed, so removing an item doesn't
                // skip the one after it.
                for(int i = 0; i < tempSelections.Count;)
                    if(tempSelections[i].IsExpired)
                        tempSelections.RemoveAt(i);
                    else
                        ++i;
            }
        }

        public void SetBitmap(System.Drawing.Bitmap bitmap)
        {
            overlayBitmap = bitmap;
        }
        
        void ApplySelection(IFrameSource rsc)
        {
            var cs = Selection;
            if(cs == null)
                return;

            var chcc = new ChangeColorContext() { HighlightColor = highlighColor };

            // If only one object is selected, that can be in total or only some specified points
            if(cs.GetUniverses().Count == 1 && TryToHighlightPoints(cs.GetUniverses()[0], rsc, chcc))
                return;

            foreach(var gis in cs.GetUniverses())
                HighlighSegments(gis, rsc, chcc);
        }

        /// <summary>
        /// Returns false, so the caller highlights whole curves, when the universe is out of range,
        /// there isn't exactly one channel, that channel is out of range, or there are no segment
        /// indices. Otherwise it returns true, even if every listed segment index is out of range
        /// and skipped.
        /// </summary>
        static bool TryToHighlightPoints(UniverseMapping gis, IFrameSource rsc, ChangeColorContext chcc)
        {
            if(!Arrays.IsInArrayRange(gis.GetUniverse(), rsc.GetFrame().Frames))
                return false;

            var df = rsc.GetFrame()[gis.GetUniverse()];
            if(gis.GetChannels().Count != 1)
                return false;

            if(!Arrays.IsInArrayRange(gis.GetChannels()[0], df.Curves))
                return false;

            var c = df.Curves[gis.GetChannels()[0]];
            if(gis.GetSecondaryChannels().Count == 0)
                return false;

            foreach(var segIdx in gis.GetSecondaryChannels())
            {
                if(segIdx < 0 || c.Segments.Count <= segIdx)
                    continue;

                HighlightSegmentColor(c.Segments[segIdx], chcc);
            }

            return true;
        }

        /// <summary>
        /// Recolours every segment of every curve in the mapped universe.
        /// </summary>
        static void HighlighAllSegments(UniverseMapping gis, IFrameSource rsc, ChangeColorContext chcc)
        {
            if(!Arrays.IsInArrayRange(gis.GetUniverse(), rsc.GetFrame().Frames))
                return;

            var df = rsc.GetFrame()[gis.GetUniverse()];
            for(int ci = 0; ci < df.Curves.Count; ++ci)
                HighlighCurve(ci, df, chcc);
        }

        static void HighlighSegments(UniverseMapping gis, IFrameSource rsc, ChangeColorContext chcc)
        {
            if(!Arrays.IsInArrayRange(gis.GetUniverse(), rsc.GetFrame().Frames))
                return;

            var df = rsc.GetFrame()[gis.GetUniverse()];
            // When there are several channels, or no segment indices, every listed curve is
            // highlighted in full.
            if(gis.GetChannels().Count > 1 || gis.GetSecondaryChannels().Count == 0)
            {
                for(int i = 0; i < gis.GetChannels().Count; ++i)
                    HighlighCurve(gis.GetChannels()[i], df, chcc);

                return;
            }
        }

        static void HighlighCurve(int ci, DeviceFrame df, ChangeColorContext chcc)
        {
            // Curve indices outside the frame's curve list are ignored.
            if(!Arrays.IsInArrayRange(ci, df.Curves))
                return;

            df.Curves[ci].Segments.ForEach(s => HighlightSegmentColor(s, chcc));
        }

        static void HighlightSegmentColor(DFSegment seg, ChangeColorContext chcc)
        {
            // Each point's new colour comes from MergeFunc applied to its current colour and the
            // highlight colour.
            seg.Points.ForEach(pt => pt.Color = chcc.MergeFunc(pt.Color, chcc.HighlightColor));
        }

        void ApplyBackgroundBitmap(IFrameSource rsc)
        {
            // Read once into a local, so a concurrent SetBitmap cannot swap the bitmap between the
            // null check and its use.
            var b = overlayBitmap;
            if(b == null)
                return;

            // All points of every frame are set to black before the grabber draws the bitmap onto
            // them.
            foreach(var fr in rsc.GetFrame().Frames)
                fr.Points.ForEach(pt => pt.Color = new ColorRGBW(0, 0, 0));

            grabberScene.CustomGrabbedBitmap = b;
            grabberScene.Render(rsc);
        }

        /// <summary>
        /// Pairs a highlight colour with the function that merges it into each point's existing
        /// colour.
        /// </summary>
        class ChangeColorContext
        {
            public ColorRGBW HighlightColor { get; set; }
            /// <summary>
            /// The default ignores the input colour and returns the highlight unchanged.
            /// </summary>
            public Func<ColorRGBW, ColorRGBW, ColorRGBW> MergeFunc { get; set; } =
                (ColorRGBW inputColor, ColorRGBW highlightColor) =>
                {
                    return highlightColor;
                };

            public static ColorRGBW AlphaMixColors(ColorRGBW inputColor, ColorRGBW highlightColor)
            {
                // Alpha 0 gives pure highlight, and alpha 255 keeps the input colour, so a flash fades out.
                float subAlpha = (float)highlightColor.A / 255.0f;
                return new ColorRGBW((byte)MathUtils.LinearInterpolation((float)highlightColor.R, (float)inputColor.R, subAlpha),
                                     (byte)MathUtils.LinearInterpolation((float)highlightColor.G, (float)inputColor.G, subAlpha),
                                     (byte)MathUtils.LinearInterpolation((float)highlightColor.B, (float)inputColor.B, subAlpha),
                                     (byte)MathUtils.LinearInterpolation((float)highlightColor.W, (float)inputColor.W, subAlpha));
            }
        }

        /// <summary>
        /// Static, so switching IsActivated on one scene switches it for all of them.
        /// </summary>
        static bool highlightEnabled = true;

        System.Drawing.Bitmap overlayBitmap;
        ColorRGBW highlighColor = new ColorRGBW(255, 0, 0);
        List<TemporarySelection> tempSelections = new List<TemporarySelection>();
        SceneGrabber grabberScene = new SceneGrabber();
    }
}
