/*
 * Rotates point colors along a frame, and scans a frame's points as alternating runs of lit and
 * blanked points. The two static methods move each color a given number of positions backward or
 * forward in place; colors that fall off one end wrap onto the other, while the point positions
 * stay where they are. OptimizeFrame walks the points with the private skip helpers, copying lit
 * runs into a local list. It treats a blanked run as ending at the next lit point, which may lie
 * past the frame's end and wrap to its start.
 */
using System.Collections.Generic;

namespace ValneVio.Laser.Blanking
{
    public class AdvancedBlankOptimizer
    {
        /// <summary>
        /// Point i takes the color of point i + shift, wrapping past the end: A B C D E with shift
        /// 2 becomes C D E A B. Indices ahead of i are still untouched when read. The first shift
        /// colors are saved because they are overwritten before the wrapped indices need them. A
        /// shift of zero leaves every color as it was.
        /// </summary>
        public static void ShiftColorsBack(LFrame frame, int shift)
        {
            LPoint[] points = frame.Points;
            if (shift >= points.Length)
                return;

            //get first stored colors
            System.Drawing.Color[] firstColors = new System.Drawing.Color[shift];
            for (int firstIndex = 0; firstIndex < shift; firstIndex++)
            {
                firstColors[firstIndex] = points[firstIndex].Color;
            }

            for (int i = 0; i < points.Length; i++)
            {
                int moveForward = i + shift;
                if (moveForward >= points.Length)
                {
                    moveForward -= points.Length;
                    points[i].Color = firstColors[moveForward];
                }
                else
                {
                    points[i].Color = points[moveForward].Color;
                }
            }
        }

        /// <summary>
        /// Point i takes the color of point i - shift. The loop walks from the end so each source
        /// below i is read before it is overwritten. A B C D E with shift 2 becomes D E A B C, with
        /// the saved last colors D and E filling indices 0 and 1.
        /// </summary>
        public static void ShiftColorsForward(LFrame frame, int shift)
        {
            LPoint[] points = frame.Points;
            if (shift <= 0 || shift >= points.Length)
                return;

            //get last stored colors
            System.Drawing.Color[] lastColors = new System.Drawing.Color[shift];
            for (int lastIndex = 0; lastIndex < shift; lastIndex++)
            {
                lastColors[lastIndex] = points[points.Length - shift + lastIndex].Color;
            }

            //go back
            for (int i = points.Length - 1; i >= 0; i--)
            {
                int moveBack = i - shift;
                if (moveBack >= 0)
                {
                    points[i].Color = points[moveBack].Color;
                }
                else
                {
                    points[i].Color = lastColors[shift + moveBack];
                }
            }
        }

        public AdvancedBlankOptimizer()
        {
        }

        public void OptimizeFrame(ref LFrame frame)
        {
            List<LPoint> optimizedPoints = new List<LPoint>();

            int currentStartIndex = 0;
            int prevStartIndex = 0;
            LPoint[] currentPoints = frame.Points;

            while (currentStartIndex < currentPoints.Length)
            {
                //add non-blanked points until a blanked one
                if (!SkipNonBlankedPointsAndAddToOptimized(currentPoints, ref currentStartIndex, optimizedPoints))
                    break;
                // This is reached only when the frame starts with a blanked point. That point is
                // added once; on the next pass the skip adds nothing, the list is no longer empty,
                // and the blanked run is processed.
                if (optimizedPoints.Count == 0)
                {
                    //first point in frame is blanked
                    optimizedPoints.Add(currentPoints[currentStartIndex]);
                    continue;
                }

                //skip blanked points - then fill between them
                prevStartIndex = currentStartIndex;
                if (!SkipBlankedPoints(currentPoints, ref currentStartIndex))
                    break;

                AddBlankedPoints(currentPoints[prevStartIndex], currentPoints[currentStartIndex], optimizedPoints);
                //wrapped around to the beginning, which is already added
                if (currentStartIndex < prevStartIndex)
                    break;
            }
        }

        /// <summary>
        /// Appends each lit point from currentIndex onward and leaves currentIndex on the first
        /// blanked point. Returns false when the end is reached without one, which ends
        /// OptimizeFrame's loop.
        /// </summary>
        bool SkipNonBlankedPointsAndAddToOptimized(LPoint[] points, ref int currentIndex, List<LPoint> optimized)
        {
            while (currentIndex < points.Length && !points[currentIndex].IsBlank)
            {
                optimized.Add(points[currentIndex]);
                currentIndex++;
            }

            //if currentIndex is not in bounds, it is not found
            if (currentIndex < points.Length)
                return true;

            return false;
        }

        /// <summary>
        /// Moves currentIndex past blanked points to the next lit point, continuing from index 0
        /// after running off the end. Returns false if it ends where it started.
        /// </summary>
        bool SkipBlankedPoints(LPoint[] points, ref int currentIndex)
        {
            int startIndex = currentIndex;

            do
            {
                while (currentIndex < points.Length && points[currentIndex].IsBlank)
                {
                    //jump to non-blanked point or end
                    currentIndex++;
                }

                if (currentIndex == points.Length)
                {
                    //goto beginning of frame  
                    currentIndex = 0;
                }
                else
                {
                    //non-blanked point found
                    break;
                }
            } while (currentIndex != startIndex);

            if (currentIndex == startIndex)
            {
                //back at the starting point
                return false;
            }

            return true;
        }

        void AddBlankedPoints(LPoint startPoint, LPoint endPoint, List<LPoint> optimized)
        {
        }
    }
}
