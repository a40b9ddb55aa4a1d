/*
 * Holds a four-corner quadrilateral and maps points from unit-square coordinates into it by
 * bilinear interpolation. The corners start as the unit square and are persisted through the
 * XmlStclSerialized attribute. After loading, InitAfterLoad restores the unit square whenever the
 * stored array does not hold exactly four points.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValneVio;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using ValneVio.Xml;

namespace Reactivo.Data.Devices
{
	public class CaptureArea : IXmlLoadObjectInitAfter
	{
		/// <summary>
		/// Corner order is pts[0] and pts[1] along the edge that pt.X runs along at pt.Y of zero,
		/// then pts[2] and pts[3] along the opposite edge, with pts[3] facing pts[0]; Transform
		/// depends on this order.
		/// </summary>
		[XmlStclSerialized(SaveName = "Points")]
		Point[]	pts = new Point[] { new Point(0, 0), new Point(1, 0), new Point(1, 1), new Point(0, 1) };

		public CaptureArea()
		{
		}

		public Point[] Points
		{
			get
			{
				return pts;
			}
		}

		public System.Collections.Generic.List<Point> PointsToList()
		{
			System.Collections.Generic.List<Point>	l = new System.Collections.Generic.List<Point>();
			for (int i = 0; i < pts.Length; i++)
			{
				l.Add(pts[i]);
			}
			return l;
		}

		/// <summary>
		/// The new instance starts with a fresh four-point array and the corners are copied into
		/// it, so the two objects do not share the array.
		/// </summary>
		public CaptureArea Clone()
		{
			CaptureArea ca = new CaptureArea();
			pts.CopyTo(ca.pts, 0);
			return ca;
		}

		/// <summary>
		/// Interpolates along edge 0→1 and along edge 3→2 by pt.X, then between those two results
		/// by pt.Y.
		/// </summary>
		public Point Transform(Point pt)
		{
			Point pu = new Point(MathUtils.LinearInterpolation(pts[0].X, pts[1].X, pt.X), MathUtils.LinearInterpolation(pts[0].Y, pts[1].Y, pt.X));
			Point pb = new Point(MathUtils.LinearInterpolation(pts[3].X, pts[2].X, pt.X), MathUtils.LinearInterpolation(pts[3].Y, pts[2].Y, pt.X));
			return new Point(MathUtils.LinearInterpolation(pu.X, pb.X, pt.Y), MathUtils.LinearInterpolation(pu.Y, pb.Y, pt.Y));
		}

		#region IXmlLoadObjectInitAfter Members

		/// <summary>
		/// Any stored array that does not hold exactly four corners is replaced with the unit
		/// square, so Transform's fixed indices 0 to 3 stay valid.
		/// </summary>
		public bool InitAfterLoad()
		{
			if (pts.Length != 4)
			{
				Reset();
			}
			return true;
		}

		#endregion

		private void Reset()
		{
			pts = new Point[] { new Point(0, 0), new Point(1, 0), new Point(1, 1), new Point(0, 1) };
		}
	}
}
