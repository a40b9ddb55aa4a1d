/*
 * Clips a laser frame's polyline against an axis-aligned box and replaces frame.Points with the
 * visible part. FindPrimaryPointPlace gives each point a six-bit outcode. Each consecutive pair is
 * then kept whole, dropped when both ends share an outside bit, or cut parametrically, with FindPi
 * giving the fraction along the segment where it meets each box plane. A piece that re-enters the
 * box is preceded by a zero-colour point at the entry. ClipWithCube writes into a fresh worst-case
 * array, while ClipWithCubeBuffered runs the same steps into a caller-owned IncreasingArray that
 * it clears first.
 */
using ValneVio.Laser;
using ValneVio.Performance;
using System;

namespace ValneVio.Mathematics {
    public class Clip {
        public Clip() {
        }

        /// <summary>
        /// Bounds are x1..x2, y1..y2 and z1..z2 with the lower value first, because
        /// FindPrimaryPointPlace tests x &lt; x1 and x &gt; x2. A point lying exactly on a plane
        /// counts as inside.
        /// </summary>
        public static void ClipWithCube(LFrame frame, float x1, float x2, float y1, float y2, float z1, float z2) {
            // A null frame or an empty point array leaves the frame unchanged.
            if (frame == null)
                return;
            if (frame.Points.Length == 0)
                return;

            LPoint[] tmp3 = frame.Points;
            LPoint a, c;
            int j, i;
            float sectionPlace, tmpPlace;

            // In the worst case the first point adds one entry and each later segment adds at most
            // three, so n points need at most 3n − 2 slots.
            LPoint[] newPoints = new LPoint[3 * frame.Points.Length];
            j = 0;

            ClipOutCode aPointPlace;
            ClipOutCode cPointPlace;

            aPointPlace = 0;
            cPointPlace = 0;

            a = tmp3[0];
            // The loop below emits only the end point c of each segment, so the first point is
            // added here if it lies inside the box.
            aPointPlace = FindPrimaryPointPlace(a, x1, x2, y1, y2, z1, z2);
            if (aPointPlace == 0) {
                newPoints[j] = a;
                j++;
            }

            for (i = 0; i < tmp3.Length - 1; i++) {
                a = tmp3[i];
                c = tmp3[i + 1];

                // Both outcodes are recomputed on every pass, so c's code is computed again when
                // it becomes the next a.
                aPointPlace = FindPrimaryPointPlace(a, x1, x2, y1, y2, z1, z2);
                cPointPlace = FindPrimaryPointPlace(c, x1, x2, y1, y2, z1, z2);

                // ВИДИМА
                if (aPointPlace == 0 && cPointPlace == 0) {
                    // When the whole segment is inside, only c is emitted; a was already emitted
                    // as the first point or as the previous c.
                    newPoints[j] = c;
                    j++;
                }
                // МОЖЕТ БЫТЬ ВИДИМА
                else if ((aPointPlace & cPointPlace) == 0) {

                    // This branch runs when the outcodes share no bit, meaning the segment is not
                    // trivially outside any one plane. Pairs that do share a bit are dropped with
                    // no output. When c.IsBlank is true no intersection is computed: c is kept
                    // only if it is inside, and otherwise the segment adds nothing.
                    if (c.IsBlank) {
                        if (cPointPlace == 0) {
                            newPoints[j] = c;
                            j++;
                        }
                    }
                    else {

                        // Находим пересечения с плоскостями.
                        sectionPlace = 0;
                        // sectionPlace starts at 0 and becomes the largest parameter where the
                        // segment crosses a plane that a is outside of. tmpPlace starts at 1 and
                        // becomes the smallest parameter where it crosses a plane that c is
                        // outside of. The part inside the box lies between the two along a + t(c −
                        // a).
                        tmpPlace = 1;
                        float piParamSecond;

                        // x = x1
                        if (FindPi(a.x, c.x, x1, out piParamSecond) == true) {
                            // Example with x1 = 0 and x2 = 10: a.x = −5 (outcode left) and c.x = 5
                            // give t = (0 − (−5)) / (5 − (−5)) = 0.5, so sectionPlace becomes 0.5.
                            // The x2 crossing at t = 1.5 is ignored because neither end has the
                            // right bit. When FindPi returns false the segment is parallel to that
                            // plane, and the plane is skipped.
                            if ((aPointPlace & ClipOutCode.left) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.left) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // x = x2
                        if (FindPi(a.x, c.x, x2, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.right) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.right) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // y = y1
                        if (FindPi(a.y, c.y, y1, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.bottom) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.bottom) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // y = y2
                        if (FindPi(a.y, c.y, y2, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.top) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.top) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // z = z1
                        if (FindPi(a.z, c.z, z1, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.far) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.far) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // z = z2
                        if (FindPi(a.z, c.z, z2, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.near) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.near) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // Заносим видимые результаты.
                        // a -> PL1 -> PL2 -> c
                        if (aPointPlace == 0) {
                            // a is inside, so only the exit point moves: c is pulled back to
                            // parameter tmpPlace and keeps its own colour. E.g. a.x = 5, c.x = 15
                            // and x2 = 10 give tmpPlace 0.5 and c.x = 10.
                            c.x = a.x + tmpPlace * (c.x - a.x);
                            c.y = a.y + tmpPlace * (c.y - a.y);
                            c.z = a.z + tmpPlace * (c.z - a.z);
                            newPoints[j] = c;
                            newPoints[j].r = c.r;
                            newPoints[j].g = c.g;
                            newPoints[j].b = c.b;
                            j++;
                        }

                        // a -> PL1 -> Black -> PL2 -> c
                        else if (sectionPlace <= tmpPlace) {
                            // a is outside. If the entry parameter exceeds the exit parameter, the
                            // segment misses the box and nothing is emitted.
                            LPoint onPlane1;
                            LPoint onPlane2;

                            // onPlane1 is the entry point, with zero colour, auxiliary 0 and
                            // multiplier 1. onPlane2 is the exit point with c's colour. When c is
                            // inside, tmpPlace stays 1, so onPlane2 lands on c itself.
                            onPlane1.x = a.x + sectionPlace * (c.x - a.x);
                            onPlane1.y = a.y + sectionPlace * (c.y - a.y);
                            onPlane1.z = a.z + sectionPlace * (c.z - a.z);
                            onPlane1.r = 0;
                            onPlane1.g = 0;
                            onPlane1.b = 0;
                            onPlane1.auxiliary = 0;
                            onPlane1.multiplier = 1;

                            onPlane2.x = a.x + tmpPlace * (c.x - a.x);
                            onPlane2.y = a.y + tmpPlace * (c.y - a.y);
                            onPlane2.z = a.z + tmpPlace * (c.z - a.z);
                            onPlane2.r = c.r;
                            onPlane2.g = c.g;
                            onPlane2.b = c.b;
                            onPlane2.auxiliary = 0;
                            onPlane2.multiplier = 1;

                            // The entry point is emitted twice, first with zero colour and then
                            // with a's colour.
                            newPoints[j] = onPlane1;
                            j++;

                            newPoints[j] = onPlane1;
                            newPoints[j].r = a.r;
                            newPoints[j].g = a.g;
                            newPoints[j].b = a.b;
                            j++;

                            // With this exit point the segment has added three entries, the worst
                            // case counted in the array size.
                            newPoints[j] = onPlane2;
                            j++;
                        }
                    }
                }
            }

            // Only the j filled entries are copied, and the frame receives a new array.
            frame.Points = new LPoint[j];
            Array.Copy(newPoints, 0, frame.Points, 0, j);
        }

        /// <summary>
        /// Performs the same clipping as ClipWithCube, but results accumulate in buffer instead of
        /// a fresh 3n array, and frame.Points then becomes buffer.ToArray(). The buffer's earlier
        /// contents are discarded, so it must not hold data the caller still needs. On a null or
        /// empty frame the buffer is left untouched.
        /// </summary>
        public static void ClipWithCubeBuffered(LFrame frame, IncreasingArray<LPoint> buffer, float x1, float x2, float y1, float y2, float z1, float z2) {
            if (frame == null)
                return;
            if (frame.Points.Length == 0)
                return;

            LPoint[] tmp3 = frame.Points;
            LPoint a, c;
            int i;
            float sectionPlace, tmpPlace;
            float piParamSecond;

            buffer.Clear();

            ClipOutCode aPointPlace;
            ClipOutCode cPointPlace;

            aPointPlace = 0;
            cPointPlace = 0;

            a = tmp3[0];
            aPointPlace = FindPrimaryPointPlace(a, x1, x2, y1, y2, z1, z2);
            if (aPointPlace == 0)
                buffer.Add(a);

            for (i = 0; i < tmp3.Length - 1; i++) {
                a = tmp3[i];
                c = tmp3[i + 1];

                aPointPlace = FindPrimaryPointPlace(a, x1, x2, y1, y2, z1, z2);
                cPointPlace = FindPrimaryPointPlace(c, x1, x2, y1, y2, z1, z2);

                // ВИДИМА
                if (aPointPlace == 0 && cPointPlace == 0) {
                    buffer.Add(c);
                }
                // МОЖЕТ БЫТЬ ВИДИМА
                else if ((aPointPlace & cPointPlace) == 0) {
                    if (c.IsBlank) {
                        if (cPointPlace == 0) {
                            buffer.Add(c);
                        }
                    }
                    else {
                        // Находим пересечения с плоскостями.
                        sectionPlace = 0;
                        tmpPlace = 1;

                        // x = x1
                        if (FindPi(a.x, c.x, x1, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.left) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.left) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // x = x2
                        if (FindPi(a.x, c.x, x2, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.right) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.right) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // y = y1
                        if (FindPi(a.y, c.y, y1, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.bottom) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.bottom) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // y = y2
                        if (FindPi(a.y, c.y, y2, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.top) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.top) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // z = z1
                        if (FindPi(a.z, c.z, z1, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.far) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.far) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // z = z2
                        if (FindPi(a.z, c.z, z2, out piParamSecond) == true) {
                            if ((aPointPlace & ClipOutCode.near) != 0)
                                if (piParamSecond > sectionPlace) sectionPlace = piParamSecond;
                            if ((cPointPlace & ClipOutCode.near) != 0)
                                if (piParamSecond < tmpPlace) tmpPlace = piParamSecond;
                        }

                        // Заносим видимые результаты.
                        // a -> PL1 -> PL2 -> c
                        if (aPointPlace == 0) {
                            c.x = a.x + tmpPlace * (c.x - a.x);
                            c.y = a.y + tmpPlace * (c.y - a.y);
                            c.z = a.z + tmpPlace * (c.z - a.z);
                            buffer.Add(c);
                        }

                        // a -> PL1 -> Black -> PL2 -> c
                        else if (sectionPlace <= tmpPlace) {
                            LPoint onPlane1;
                            LPoint onPlane2;

                            onPlane1.x = a.x + sectionPlace * (c.x - a.x);
                            onPlane1.y = a.y + sectionPlace * (c.y - a.y);
                            onPlane1.z = a.z + sectionPlace * (c.z - a.z);
                            onPlane1.r = 0;
                            onPlane1.g = 0;
                            onPlane1.b = 0;
                            onPlane1.auxiliary = 0;
                            onPlane1.multiplier = 1;

                            onPlane2.x = a.x + tmpPlace * (c.x - a.x);
                            onPlane2.y = a.y + tmpPlace * (c.y - a.y);
                            onPlane2.z = a.z + tmpPlace * (c.z - a.z);
                            onPlane2.r = c.r;
                            onPlane2.g = c.g;
                            onPlane2.b = c.b;
                            onPlane2.auxiliary = 0;
                            onPlane2.multiplier = 1;

                            buffer.Add(onPlane1);

                            // LPoint is a struct, since it is filled field by field without
                            // construction. So the entry just added keeps zero colour, while this
                            // second copy of the entry point takes a's colour.
                            onPlane1.r = a.r;
                            onPlane1.g = a.g;
                            onPlane1.b = a.b;
                            buffer.Add(onPlane1);

                            buffer.Add(onPlane2);
                        }
                    }
                }
            }

            frame.Points = buffer.ToArray();
        }

        /// <summary>
        /// Returns 0 for a point inside or on the box, and otherwise sets one bit per violated
        /// plane. E.g. x &lt; x1 together with z &gt; z2 gives left | near = 8 | 16 = 24.
        /// </summary>
        private static ClipOutCode FindPrimaryPointPlace(LPoint point, float x1, float x2, float y1, float y2, float z1, float z2) {
            ClipOutCode res;
            res = 0;
            if (point.x < x1)
                res |= ClipOutCode.left;
            if (point.x > x2)
                res |= ClipOutCode.right;
            if (point.y < y1)
                res |= ClipOutCode.bottom;
            if (point.y > y2)
                res |= ClipOutCode.top;
            if (point.z < z1)
                res |= ClipOutCode.far;
            if (point.z > z2)
                res |= ClipOutCode.near;
            return res;
        }

        /// <summary>
        /// Returns the fraction t along old→new at which the coordinate equals planeScetion; t can
        /// fall outside 0..1 when the crossing lies beyond the segment. Equal coordinates give no
        /// single crossing, so the method reports false with t = 0.
        /// </summary>
        private static bool FindPi(float oldCoord, float newCoord, float planeScetion, out float piParam) {
            if (newCoord != oldCoord) {
                piParam = (planeScetion - oldCoord) / (newCoord - oldCoord);
                return true;
            }
            else {
                piParam = 0;
                return false;
            }
        }

        /// <summary>
        /// Each value is a distinct bit, so codes combine with | and the a &amp; c trivial-reject
        /// test works per plane. far and near are the z &lt; z1 and z &gt; z2 sides.
        /// </summary>
        private enum ClipOutCode : byte {
            left = 8,
            right = 4,
            bottom = 2,
            top = 1,
            far = 32,
            near = 16
        };
    }
}
