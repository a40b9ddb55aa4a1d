using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;

namespace ValneVio.Mathematics {
	/// <summary>
	/// Points on cubic and quadratic Bézier curves: per-axis evaluation, adaptive de Casteljau
	/// subdivision into point lists, and curve length estimated as a sum of chords.
	/// </summary>
	public class Bezier {
		public Bezier() {
		}

		/// <summary>
		/// Finds point with param t between p0 and p3
		/// uses control points p1, p2
		/// </summary>
		public static float CubicBezier(float t, float p0, float p1, float p2, float p3) {
            float i = 1.0f - t;
			return i * i * i * p0 + 3.0f * i * i * t * p1 + 3.0f * i * t * t * p2 + t * t * t * p3;
		}

		/// <summary>
		/// Finds point with param t between p0 and p3
		/// uses control points p1, p2
		/// </summary>
		public static double CubicBezier(double t, double p0, double p1, double p2, double p3) {
			double i = 1.0f - t;
			return i * i * i * p0 + 3.0f * i * i * t * p1 + 3.0f * i * t * t * p2 + t * t * t * p3;
		}

		/// <summary>
		/// Get an array of Bezier Points
		/// </summary>
		/// <param name="p1">"Senses", "Sinni" - Points orientation</param>
		/// <param name="p2">"Senses", "Sinni" - Points orientation</param>
		/// <param name="p3">"Senses", "Sinni" - Points orientation</param>
		/// <param name="p4">"Senses", "Sinni" - Points orientation</param>
		/// <param name="pointDistanceToReach">For example, it can be set as 5. Should be positive</param>
		/// <param name="finalPoints">Outputs the array of points</param>
		public static void Bezier4DeCasteljau(PointF p1, PointF p2, PointF p3, PointF p4, float pointDistanceToReach, out List<PointF> finalPoints) {
			finalPoints = Count4BezierDeCasteljau(p1, p2, p3, p4, pointDistanceToReach);
			if (finalPoints != null) {
				finalPoints.Insert(0, p1);
				finalPoints.Add(p4);
			}
			else {
				finalPoints = new List<PointF>();
				finalPoints.Add(p1);
				finalPoints.Add(p4);
			}
		}
		/// <summary>
		/// Despite it has a same name as Bezier4, it's not same. It should be used recursively only.
		/// </summary>
		/// <param name="a">"Senses", "Sinni" - Points orientation</param>
		/// <param name="b">"Senses", "Sinni" - Points orientation</param>
		/// <param name="c">"Senses", "Sinni" - Points orientation</param>
		/// <param name="d">"Senses", "Sinni" - Points orientation</param>
		/// <param name="_rasstoyanieDoPrilglEdKtorihNawli">For example, it can be set as 5. Should be positive</param>
		private static List<PointF> Count4BezierDeCasteljau(PointF a, PointF b, PointF c, PointF d, float _rasstoyanieDoPrilglEdKtorihNawli) {
			// Stops when the chord from a to d is shorter than the limit, returning null. Only the
			// control points are used after this, so a curve whose ends coincide is not subdivided
			// at all.
			if (Distances.SquarePtDistance(a, d) < _rasstoyanieDoPrilglEdKtorihNawli * _rasstoyanieDoPrilglEdKtorihNawli) return null;

			// tmp is the midpoint of the two control points. m ends up as the curve point at t =
			// 0.5. The left half (a, ab, bc, m) and the right half (m, bcac, ac, d) are again
			// cubic curves.
			PointF tmp = new PointF((b.X + c.X) / 2, (b.Y + c.Y) / 2);
			PointF ab, bc, ac, bcac, m;

			ab = new PointF((a.X + b.X) / 2, (a.Y + b.Y) / 2);
			bc = new PointF((ab.X + tmp.X) / 2, (ab.Y + tmp.Y) / 2);
			ac = new PointF((c.X + d.X) / 2, (c.Y + d.Y) / 2);
			bcac = new PointF((ac.X + tmp.X) / 2, (ac.Y + tmp.Y) / 2);
			m = new PointF((bc.X + bcac.X) / 2, (bc.Y + bcac.Y) / 2);

			//Левая кривая:
			List<PointF> tmp2 = Count4BezierDeCasteljau(a, ab, bc, m, _rasstoyanieDoPrilglEdKtorihNawli);  // (a - m - b) - bezier
			List<PointF> ares;  // (m - d) - bezier
			ares = Count4BezierDeCasteljau(m, bcac, ac, d, _rasstoyanieDoPrilglEdKtorihNawli);
			// Only interior points are returned, in order along the curve. The caller adds the two
			// ends.
			List<PointF> res = new List<PointF>();
			if (tmp2 != null)
				for (int i = 0; i < tmp2.Count; i++)
					res.Add(tmp2[i]);
			res.Add(m);
			if (ares != null)
				for (int i = 0; i < ares.Count; i++)
					res.Add(ares[i]);
			return res;
		}


		// WPF

		public static void WPFBezier4DeCasteljau(Point p1, Point p2, Point p3, Point p4, double pointDistanceToReach, out List<Point> finalPoints) {
            finalPoints = WPFCount4BezierDeCasteljau(p1, p2, p3, p4, pointDistanceToReach);
            if (finalPoints != null) {
                finalPoints.Insert(0, p1);
                finalPoints.Add(p4);
            }
            else {
                finalPoints = new List<Point>();
                finalPoints.Add(p1);
                finalPoints.Add(p4);
            }
        }

		private static List<Point> WPFCount4BezierDeCasteljau(Point a, Point b, Point c, Point d, double _rasstoyanieDoPrilglEdKtorihNawli) {
            if (Distances.SquarePtDistance(a, d) < _rasstoyanieDoPrilglEdKtorihNawli * _rasstoyanieDoPrilglEdKtorihNawli) return null;

            Point tmp = new Point((b.X + c.X) / 2, (b.Y + c.Y) / 2);
            Point ab, bc, ac, bcac, m;

            ab = new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            bc = new Point((ab.X + tmp.X) / 2, (ab.Y + tmp.Y) / 2);
            ac = new Point((c.X + d.X) / 2, (c.Y + d.Y) / 2);
            bcac = new Point((ac.X + tmp.X) / 2, (ac.Y + tmp.Y) / 2);
            m = new Point((bc.X + bcac.X) / 2, (bc.Y + bcac.Y) / 2);

            //Левая кривая:
            List<Point> tmp2 = WPFCount4BezierDeCasteljau(a, ab, bc, m, _rasstoyanieDoPrilglEdKtorihNawli);  // (a - m - b) - bezier
            List<Point> ares;  // (m - d) - bezier
            ares = WPFCount4BezierDeCasteljau(m, bcac, ac, d, _rasstoyanieDoPrilglEdKtorihNawli);
            List<Point> res = new List<Point>();
            if (tmp2 != null)
                for (int i = 0; i < tmp2.Count; i++)
                    res.Add(tmp2[i]);
            res.Add(m);
            if (ares != null)
                for (int i = 0; i < ares.Count; i++)
                    res.Add(ares[i]);
            return res;
        }

		/// <summary>
		/// Sums the chords of a polyline with bezierCountLengthDensity segments, so the result
		/// never exceeds the true arc length. A density of 0 or less returns 0. Accumulation is in
		/// float, even though the inputs are double.
		/// </summary>
		public static double WPFCount4BezierLength(int bezierCountLengthDensity, Point p1, Point p2, Point p3, Point p4) {
            float lengthInNormalMeasures = 0;

            Point onLength = new Point(0, 0);
            Point prevOnLength = new Point(0, 0);
            for (int i = 0; i <= bezierCountLengthDensity; i++) {
                double t = (double)i / bezierCountLengthDensity;
                onLength.X = CubicBezier(t, p1.X, p2.X, p3.X, p4.X);
                onLength.Y = CubicBezier(t, p1.Y, p2.Y, p3.Y, p4.Y);
                if (i > 0)
                    lengthInNormalMeasures += (float)Vectors.VectorSize(onLength.X - prevOnLength.X, onLength.Y - prevOnLength.Y);
                prevOnLength = onLength;
            }
            return lengthInNormalMeasures;
        }

		/// <summary>
		/// Same chord sum as the WPF version. A density of 0 or less returns 0.
		/// </summary>
		public static float Count4BezierLength(int bezierCountLengthDensity, PointF p1, PointF p2, PointF p3, PointF p4) {
			float lengthInNormalMeasures = 0;

            PointF onLength = new PointF(0.0f, 0.0f);
			PointF prevOnLength = new PointF(0.0f, 0.0f);
			for (int i = 0; i <= bezierCountLengthDensity; i++) {
				float t = (float)i / bezierCountLengthDensity;
				onLength.X = CubicBezier(t, p1.X, p2.X, p3.X, p4.X);
				onLength.Y = CubicBezier(t, p1.Y, p2.Y, p3.Y, p4.Y);
                if (i > 0)
					lengthInNormalMeasures += (float)Vectors.VectorSize(onLength.X - prevOnLength.X, onLength.Y - prevOnLength.Y);
				prevOnLength = onLength;
			}
			return lengthInNormalMeasures;
        }

		

		/// <summary>
		/// Finds point with param t between p0 and p2
		/// uses control point p1
		/// </summary>
		public static float Count3Bezier(float t, float p0, float p1, float p2) {
			return (1 - t) * (1 - t) * p0 + 2 * t * (1 - t) * p1 + t * t * p2;
		}

		/// <summary>
		/// Each sampled point is truncated to integers before chords are summed, so short curves
		/// lose precision. A density of 0 or less returns 0.
		/// </summary>
		public static float Count3BezierLength(int bezierCountLengthDensity, System.Drawing.Point pt1, System.Drawing.Point pt2, System.Drawing.Point pt3) {
			int i;
			float counted = 0;
			System.Drawing.Point result = pt1;
			float t;
			System.Drawing.Point prevResult = result;
			for (i = 1; i <= bezierCountLengthDensity; i++) {
				t = i / (float)(bezierCountLengthDensity);
				result.X = (int)Count3Bezier(t, pt1.X, pt2.X, pt3.X);
				result.Y = (int)Count3Bezier(t, pt1.Y, pt2.Y, pt3.Y);
				counted += (float)Vectors.VectorSize(result.X - prevResult.X, result.Y - prevResult.Y);
				prevResult = result;
			}
			return counted;
		}

		/// <summary>
		/// Get an array of Bezier Points. Uses control point p2
		/// </summary>
		/// <param name="p1">"Senses", "Sinni" - Points orientation</param>
		/// <param name="p2">"Senses", "Sinni" - Points orientation</param>
		/// <param name="p3">"Senses", "Sinni" - Points orientation</param>
		/// <param name="pointDistanceToGet">For example, it can be set as 5. Should be positive</param>
		/// <param name="finalPoints">Outputs the array of points</param>
		public static void Bezier3DeCasteljau(System.Drawing.Point p1, System.Drawing.Point p2, System.Drawing.Point p3, float pointDistanceToGet, out System.Drawing.Point[] finalPoints) {
			List<System.Drawing.Point> tmp2 = Count3BezierDeCasteljau(p1, p2, p3, pointDistanceToGet);
			if (tmp2 != null) {
				tmp2.Insert(0, p1);
				tmp2.Add(p3);
				finalPoints = new System.Drawing.Point[tmp2.Count];
				tmp2.CopyTo(finalPoints);
			} else {
				finalPoints = new System.Drawing.Point[2];
				finalPoints[0] = p1;
				finalPoints[1] = p3;
			}
		}
		private static List<System.Drawing.Point> Count3BezierDeCasteljau(System.Drawing.Point a, System.Drawing.Point b, System.Drawing.Point c, float _rasstoyanieDoPrilglEdKtorihNawli) {
			// The stop test measures from the start point a to the control point b, not to the end
			// point c.
			if (System.Math.Pow(a.X - b.X, 2) + System.Math.Pow(a.Y - b.Y, 2) < _rasstoyanieDoPrilglEdKtorihNawli * _rasstoyanieDoPrilglEdKtorihNawli) return null;
			System.Drawing.Point ab, bc, ac;
			// Integer midpoints truncate toward zero. ac is the curve point at t = 0.5.
			ab = new System.Drawing.Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
			bc = new System.Drawing.Point((b.X + c.X) / 2, (b.Y + c.Y) / 2);
			ac = new System.Drawing.Point((ab.X + bc.X) / 2, (ab.Y + bc.Y) / 2);

			//Левая кривая:
			List<System.Drawing.Point> tmp2 = (ab == b && ac == c) ? null : Count3BezierDeCasteljau(a, ab, ac, _rasstoyanieDoPrilglEdKtorihNawli);
			List<System.Drawing.Point> ares;
			ares = (ac == a && bc == b) ? null : Count3BezierDeCasteljau(ac, bc, c, _rasstoyanieDoPrilglEdKtorihNawli);
			List<System.Drawing.Point> res = new List<System.Drawing.Point>();
			if (tmp2 != null)
				for (int i = 0; i < tmp2.Count; i++)
					res.Add(tmp2[i]);
			res.Add(ac);
			if (ares != null)
				for (int i = 0; i < ares.Count; i++)
					res.Add(ares[i]);
			return res;
		}
	}
}
