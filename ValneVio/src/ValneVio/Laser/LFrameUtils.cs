/*
 * Helpers for laser point frames: splitting a point array into drawable segments at blank points,
 * mirroring a frame on either axis, and blending two frames into a reusable output frame.
 */
namespace ValneVio.Laser;

using System;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;

public static class LFrameUtils
{
	public const float DefaultMaxNoBlankPtLen = 350;

	// lenghts are in conversion pixels, which are equal to 1/2 original pixels
	public static EnhancedList<LPointSegment> SplitToSegments( LPoint[] origPts, float MaxNoBlankPtLen = 700 )
	{
		EnhancedList<LPointSegment> segmentsOut = new();
		int i = 0;
		bool isFirstItemInSegment = true;
		// Blank points never join a segment: the following non-blank point opens a new one that
		// starts with the point before it, so [A, B, blank C, D] gives [A, B] and [C, D]; empty
		// input gives an empty list.
		while ( i < origPts.Length )
		{
			if ( origPts[i].IsBlank )
			{
				bool ResetCurSegment = true;
				// check the distance from the previous item
				if ( i > 0 )
				{
					if ( (float)Math.Sqrt( Distances.SquarePtDistance( origPts[i - 1].x, origPts[i - 1].y, origPts[i].x, origPts[i].y ) ) > MaxNoBlankPtLen )
						ResetCurSegment = true;
				}
				if ( ResetCurSegment )
				{
					isFirstItemInSegment = true;
					i++;
					continue;
				}
			}
			if ( isFirstItemInSegment == false )
			{
				segmentsOut.LastItem.Points.Add( origPts[i] );
				i++;
			}
			else
			{
				isFirstItemInSegment = false;
				LPointSegment seg = new();
				segmentsOut.Add( seg );
				if ( i > 0 )
					segmentsOut.LastItem.Points.Add( origPts[i - 1] );
				segmentsOut.LastItem.Points.Add( origPts[i] );
				i++;
			}
		}
		return segmentsOut;
	}

	public static void Invert( LFrame frame, bool x, bool y )
	{
		if ( frame == null )
			return;

		// A null frame is ignored; each point is negated on the chosen axes and stored back at its
		// index.
		for ( int i = 0; i < frame.PointCount; i++ )
		{
			var pt = frame.Points[i];
			if ( x )
				pt.x = -pt.x;
			if ( y )
				pt.y = -pt.y;
			frame.Points[i] = pt;
		}
	}

	public static void InterpolateLFrames( LFrame fr1, LFrame fr2, float t, LFrameNoAlloc final )
	{
		// The output is cleared and sized to fr2 before filling.
		final.Clear();
		final.Points.IncreaseMaxSizeTo( fr2.PointCount );
		// Frames of different length can't be paired point by point, so fr2 is copied unchanged.
		if ( fr1.PointCount != fr2.PointCount )
		{
			for ( var j = 0; j < fr2.PointCount; j++ )
				final.Points.Add( fr2.Points[j] );
			return;
		}

		for ( var i = 0; i < fr1.PointCount; i++ )
		{
			final.Points.Add( new LPoint()
			{
				x = MathUtils.LinearInterpolation( fr1.Points[i].x, fr2.Points[i].x, t ),
				y = MathUtils.LinearInterpolation( fr1.Points[i].y, fr2.Points[i].y, t ),
				r = (byte)MathUtils.LinearInterpolation( fr1.Points[i].r, fr2.Points[i].r, t ),
				g = (byte)MathUtils.LinearInterpolation( fr1.Points[i].g, fr2.Points[i].g, t ),
				b = (byte)MathUtils.LinearInterpolation( fr1.Points[i].b, fr2.Points[i].b, t ),
				multiplier = (byte)MathUtils.LinearInterpolation( fr1.Points[i].multiplier, fr2.Points[i].multiplier, t ),
			} );
		}
	}
} // class
