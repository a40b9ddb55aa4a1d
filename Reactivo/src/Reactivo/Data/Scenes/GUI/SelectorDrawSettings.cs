/*
 * Per-draw settings handed to each selector object: the drawing context, the pixel size, a
 * selection flag and two pens.
 */
using System.Windows.Media;

namespace Reactivo.Data.Scenes.GUI
{
    public class SelectorDrawSettings
    {
        public SelectorDrawSettings()
        {
        }

        public double PixelSize { get; set; }

        public DrawingContext DC { get; set; }

        public bool IsSelected { get; set; }

        public Pen SegmentPen
        {
            get
            {
                // Thickness is reset to PixelSize on each read, so a line stays one pixel wide at
                // any scale; set PixelSize before reading either pen.
                segmentPen.Thickness = PixelSize;
                return segmentPen;
            }
        }

        public Pen SelectedSegmentPen
        {
            get
            {
                selectedSegmentPen.Thickness = PixelSize;
                return selectedSegmentPen;
            }
        }

        // pens
        Pen segmentPen = new Pen(new SolidColorBrush(Colors.SkyBlue), 1);
        Pen selectedSegmentPen = new Pen(new SolidColorBrush(Colors.Red), 1);
    }
}
