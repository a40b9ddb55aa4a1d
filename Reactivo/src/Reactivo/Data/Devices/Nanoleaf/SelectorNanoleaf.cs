using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.GUI;
using ValneVio.Mathematics;
using System.Collections.Generic;
using System.Windows;

namespace Reactivo.Data.Devices.Nanoleaf
{
    /// <summary>
    /// Nanoleaf Selector
    /// </summary>
    internal class SelectorNanoleaf : ISelectorObject
    {
        /// <summary>
        /// The Real Selected Address
        /// </summary>
        public SegmentAddress SA { get; set; }

        /// <summary>
        /// The Centroids of the Panels
        /// </summary>
        public List<Point> Centroids
        {
            get
            {
                return centroids;
            }
        }

        /// <summary>
        /// Shape type
        /// </summary>
        public int ShapeType { get; set; }

        /// <summary>
        /// Shapes of the Panels
        /// </summary>
        public List<List<Point>> ShapePoints
        {
            get
            {
                return shapePoints;
            }
        }

        /// <summary>
        /// Distance from the Point to the Device
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public double DistanceFromPoint(Point p)
        {
            double minDist = double.MaxValue;

            // Shapes are closed polygons: the edge from the last point back to the first is
            // included. With no shapes, double.MaxValue is returned.
            foreach (var sp in shapePoints)
            {
                for (int i = 0; i < sp.Count; i++)
                {
                    // Wraps back to the first point to close the polygon.
                    int idx = (i + 1) % sp.Count;
                    double res = Distances.PtFromLineSegmentDistance(sp[i], sp[idx], p);
                    if (minDist > res)
                    {
                        minDist = res;
                    }
                }
            }

            return minDist;
        }

        /// <summary>
        /// Draws the Selector
        /// </summary>
        /// <param name="sds"></param>
        public void Draw(SelectorDrawSettings sds)
        {
            var sp = sds.SegmentPen;
            if (sds.IsSelected)
            {
                sp = sds.SelectedSegmentPen;
            }

            foreach (var sp1 in shapePoints)
            {
                for (int i = 0; i < sp1.Count; i++)
                {
                    int idx = (i + 1) % sp1.Count;
                    sds.DC.DrawLine(
                        sp,
                        sp1[i], sp1[idx]);
                }
            }

            // Each centroid is drawn as a cross with arms PixelSize long on each side.
            foreach (var c in centroids)
            {
                sds.DC.DrawLine(sp, new Point(c.X - sds.PixelSize, c.Y), new Point(c.X + sds.PixelSize, c.Y));
                sds.DC.DrawLine(sp, new Point(c.X, c.Y - sds.PixelSize), new Point(c.X, c.Y + sds.PixelSize));
            }
        }

        /// <summary>
        /// Panel Centroids
        /// </summary>
        private List<Point> centroids = new List<Point>();

        /// <summary>
        /// ShapePoints of the Panels
        /// </summary>
        private List<List<Point>> shapePoints = new List<List<Point>>();
    }
}
