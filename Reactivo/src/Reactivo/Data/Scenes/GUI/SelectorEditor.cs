/*
 * Draws the context's selector objects and picks the one nearest a click.
 */
using ValneVio.Mathematics;
using ValneVio.WPF.GUI;

using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Reactivo.Data.Scenes.GUI
{
    public class SelectorEditor
    {
        Pen bgPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 192, 0)), 1);

        Pen bgUsedPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 64, 0)), 1);

        Pen selSegPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 0, 0)), 1);


        public SelectorEditor()
        {
        }

        public double PixelSize { get; set; }

        public SelectorContext SC { get; set; }

        public void Draw(DrawingContext dc)
        {
            if (SC == null)
            {
                return;
            }

            SelectorDrawSettings sds = new SelectorDrawSettings()
            {
                DC = dc,
                PixelSize = PixelSize,
            };

            // One settings object is reused for all objects, with IsSelected set for each object
            // before it draws.
            SC.Objects.ForEach(selObj => {
                sds.IsSelected = (selObj.SA == SC.SelSeg);
                selObj.Draw(sds);
            });
        }

        private Pen GetCorrectPen(Pen p, double thicknessMultiplier = 1.0)
        {
            p.Thickness = (thicknessMultiplier * PixelSize);
            return p;
        }

        public bool LeftMouseDown(PointerState mc)
        {
            double closestDist = double.MaxValue;
            double catchDist = 8.0 * PixelSize;

            // The old selection is cleared first, so a click away from every object leaves nothing
            // selected.
            SC.SelSeg = null;
            SC.Objects.ForEach(selObj => {
                double dist = selObj.DistanceFromPoint(mc.GetPosition());
                // Only objects closer than 8 pixels count, and the nearest wins. With PixelSize
                // 0.5 the limit is 4 units, so objects at 3 and 2 give the one at 2, while one at
                // 5 is ignored; on equal distances the first one stays.
                if (dist < catchDist && dist < closestDist)
                {
                    double distScaled = dist / PixelSize;
                    Trace.WriteLine("Segment selected: with dist = " + distScaled);

                    closestDist = dist;
                    SC.SelSeg = selObj.SA;
                }
            });

            // Fired even when nothing was picked, so listeners can hide their editors.
            SC.SelectionChanged?.Invoke();

            return false;
        }
    }
}
