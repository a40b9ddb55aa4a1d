/*
 * Static helpers for clamping values in place, range tests, wrap-around modulo, interpolation, 2D
 * rotation, angle conversion and working on the base-10 digits of integers. The clamp and
 * digit-editing methods take their target by ref and change the caller's variable. The other
 * methods return new values. GetDigit and DigitsCount are the building blocks that SetDigit,
 * RemDigit and PutToDigitRange call. No method keeps state between calls.
 */
using System;
using System.Linq;
using System.Windows;

namespace ValneVio.Mathematics
{
    public class MathUtils
    {
        public const float Epsilon = 0.0001f;

        /// <summary>
        /// The two bounds are checked in order, so if low is greater than high the upper check
        /// wins. For example, what=3, low=10, high=5 becomes 10 and then 5.
        /// </summary>
        public static void PutToRange(ref double what, double low, double high)
        {
            if (what < low)
                what = low;
            if (what > high)
                what = high;
        }
        public static void PutToRange(ref float what, float low, float high)
        {
            if (what < low)
                what = low;
            if (what > high)
                what = high;
        }
        public static void PutToRange(ref int what, int low, int high)
        {
            if (what < low)
                what = low;
            if (what > high)
                what = high;
        }
        public static void PutToRange(ref UInt16 what, UInt16 low, UInt16 high)
        {
            if (what < low)
                what = low;
            if (what > high)
                what = high;
        }
        public static void PutToRange(ref UInt32 what, UInt32 low, UInt32 high)
        {
            if (what < low)
                what = low;
            if (what > high)
                what = high;
        }
        public static void PutToRange(ref Int64 what, Int64 low, Int64 high)
        {
            if (what < low)
                what = low;
            if (what > high)
                what = high;
        }
        public static void PutToRange(ref byte what, byte low, byte high)
        {
            if (what < low)
                what = low;
            if (what > high)
                what = high;
        }
        /// <summary>
        /// Both ends are inclusive, so what equal to min or max counts as in range.
        /// </summary>
        public static bool IsInRange(int what, int min, int max)
        {
            return min <= what && what <= max ? true : false;
        }
        public static bool IsInRange(float what, float min, float max)
        {
            return min <= what && what <= max ? true : false;
        }
        public static bool IsInRange(double what, double min, double max)
        {
            return min <= what && what <= max ? true : false;
        }
        /// <summary>
        /// Despite the name, this caps val from above: val=7, compare=5 gives 5, while a smaller
        /// val stays as it is.
        /// </summary>
        public static void SetToMin(ref double val, double compare)
        {
            if (val > compare)
                val = compare;
        }
        /// <summary>
        /// Raises val to compare when it is below it, so compare acts as a lower bound.
        /// </summary>
        public static void SetToMax(ref double val, double compare)
        {
            if (val < compare)
                val = compare;
        }
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp;
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// The result is kept in [0, modulo) for negative input, unlike C#'s %, which keeps the
        /// sign of the dividend. For example, -7 and 3 give (3 - 7 % 3) % 3 = (3 - 1) % 3 = 2. Zero
        /// goes to the else branch and gives (modulo - 0) % modulo = 0.
        /// </summary>
        public static int SafeModulo(int whatToModulo, int modulo)
        {
            if (whatToModulo > 0)
                return whatToModulo % modulo;
            else
                return (modulo - (Math.Abs(whatToModulo) % modulo))  % modulo;
        }
        /// <summary>
        /// Truncates the quotient to an int and subtracts whole multiples. A negative input is
        /// reflected from modulo, so -7 and 3 give n=2, 7-6=1, and then 3-1=2.
        /// </summary>
        public static float FloatModulo(float whatToModulo, float modulo)
        {
            int n = 0;
            if (whatToModulo >= 0)
            {
                n = (int)(whatToModulo / modulo);
                return whatToModulo - n * modulo;
            }
            else
            {
                whatToModulo = Math.Abs(whatToModulo);
                n = (int)(whatToModulo / modulo);
                return modulo - (whatToModulo - n * modulo);
            }
        }
        /// <summary>
        /// Wraps f into its fractional part measured upward. For example, 2.25 gives 0.25, and
        /// -2.25 has n=-2, so f += 3, giving 0.75.
        /// </summary>
        public static float FloatModulo(float f)
        {
            int n = (int)f;
            if (f < 0)
                f += -n + 1;
            else
                f -= n;
            return f;
        }
        public static double DoubleModulo(double whatToModulo, double modulo)
        {
            int n = 0;
            if (whatToModulo >= 0)
            {
                n = (int)(whatToModulo / modulo);
                return whatToModulo - n * modulo;
            }
            else
            {
                whatToModulo = Math.Abs(whatToModulo);
                n = (int)(whatToModulo / modulo);
                return modulo - (whatToModulo - n * modulo);
            }
        }

        public static float LinearInterpolation(float p1, float p2, float t)
        {
            // Result = p1 + t(p2 – p1), where t is a value between 0 and 1.
            return p1 + t * (p2 - p1);
        }
        public static double LinearInterpolation(double p1, double p2, double t)
        {
            // Result = p1 + t(p2 – p1), where t is a value between 0 and 1.
            return p1 + t * (p2 - p1);
        }
        public static System.Drawing.PointF LinearInterpolation(System.Drawing.PointF p1, System.Drawing.PointF p2, float t)
        {
            // Result = p1 + t(p2 – p1), where t is a value between 0 and 1.
            float ptX = p1.X + t * (p2.X - p1.X);
            float ptY = p1.Y + t * (p2.Y - p1.Y);
            return new System.Drawing.PointF(ptX, ptY);
        }
        /// <summary>
        /// Multiplies before dividing so integer division truncates only once. For example, p1=10,
        /// p2=20, t=1, whole=3 gives 10 + 10/3 = 13.
        /// </summary>
        public static int LinearInterpolation(int p1, int p2, int t, int whole)
        {
            // Result = p1 + t(p2 – p1) / whole, where t is a value between 0 and whole.
            return p1 + t * (p2 - p1) / whole;
        }
        /// <summary>
        /// Applies x' = x cos + y sin, y' = -x sin + y cos. With a y-up frame this turns by -angle,
        /// so (1,0) at π/2 becomes (0,-1).
        /// </summary>
        public static Point RotatePointCW(double angleInRad, Point p)
        {
            double cos = Math.Cos(angleInRad);
            double sin = Math.Sin(angleInRad);
            return new Point(p.X * cos + p.Y * sin, -p.X * sin + p.Y * cos);
        }
        public static Vector RotateVectorCW(double angleInRad, Vector p)
        {
            double cos = Math.Cos(angleInRad);
            double sin = Math.Sin(angleInRad);
            return new Vector(p.X * cos + p.Y * sin, -p.X * sin + p.Y * cos);
        }
        /// <summary>
        /// Point is a struct, so shifting p to the origin changes only the local copy. The rotated
        /// offset is added back to rotCenter.
        /// </summary>
        public static Point RotatePointCWAroundPt(double angleInRad, Point p, Point rotCenter)
        {
            double cos = Math.Cos(angleInRad);
            double sin = Math.Sin(angleInRad);
            p.X -= rotCenter.X;
            p.Y -= rotCenter.Y;
            return new Point(rotCenter.X + p.X * cos + p.Y * sin, rotCenter.Y - p.X * sin + p.Y * cos);
        }
        public static double DegToRad(double angleInDeg)
        {
            return (angleInDeg / 180) * Math.PI;
        }
        public static double RadToDeg(double angleInRad)
        {
            return (angleInRad / Math.PI) * 180;
        }

        /// <summary>
        /// Counts digits of the absolute value by growing a power of ten until it exceeds num. temp
        /// is a long so multiplying by 10 cannot overflow near int.MaxValue. For example, 0 gives 1
        /// and 999 stops at temp=1000 with 3.
        /// </summary>
        public static int DigitsCount(int num)
        {
            if (num < 0)
                num *= -1;
            int digits = 1;
            long temp = 10;
            while (temp <= num)
            {
                temp *= 10;
                digits++;
            }
            return digits;
        }
        /// <summary>
        /// Index 0 is the units digit. For example, num=4721 with index 2 divides by 100 to give
        /// 47, keeps 47-40=7, and then scales up and back down to return 7. A negative num yields a
        /// negative digit because C# division truncates toward zero.
        /// </summary>
        public static int GetDigit(int num, int digitIndex)
        {
            int onVal = 1;
            for (int i = 0; i < digitIndex; i++)
                onVal *= 10;

            num /= onVal;
            num -= (num / 10) * 10;
            num *= onVal;

            for (int i = 0; i < digitIndex; i++)
                num /= 10;

            return num;
        }
        /// <summary>
        /// Replaces one digit by adding the difference of the two place values. For example, 4721
        /// with digit 9 at index 2 gives 4721-700+900=4921.
        /// </summary>
        public static void SetDigit(ref int num, int digit, int digitIndex)
        {
            int oldDigit = GetDigit(num, digitIndex);
            for (int i = 0; i < digitIndex; i++)
            {
                digit *= 10;
                oldDigit *= 10;
            }
            num = num - oldDigit + digit;
        }
        /// <summary>
        /// Rebuilds the number from the digits below the index plus the digits above it shifted
        /// down one place. For example, 4721 at index 1 gives left=1, right=4700/10=470, and so
        /// 471.
        /// </summary>
        public static void RemDigit(ref int num, int digitIndex)
        {
            int i, j;
            int leftVal = 0;
            for (i = 0; i < digitIndex; i++)
                leftVal += GetDigit(num, i) * (int)Math.Pow(10, i);

            int rightVal;
            int digits = DigitsCount(num);
            rightVal = 0;
            for (j = digitIndex + 1; j < digits; j++)
                rightVal += GetDigit(num, j) * (int)Math.Pow(10, j);
            num = leftVal + (rightVal / 10);
        }
        /// <summary>
        /// Adjusts num digit by digit from the most significant place. Below min, it is first
        /// padded with trailing zeros to min's length, and then each lower digit is raised to min's
        /// digit until num reaches min. For example, 12 with min 30 becomes 32. Above max, extra
        /// low digits are dropped, and then digits are lowered to max's. For example, 1234 with max
        /// 500 becomes 123, and 789 becomes 589, then 509, then 500.
        /// </summary>
        public static void PutToDigitRange(ref int num, int min, int max) 
        {
            int digits = DigitsCount(num);
            int i, j, val1, min1, temp1, val2, max2, temp2;
            int minDigits = DigitsCount(min);
            int maxDigits = DigitsCount(max);
            if (num < min)
            {
                for (; digits < minDigits; digits++)
                    num *= 10;

                // The loop stops as soon as num is no longer below min, so lower digits keep their
                // values.
                for (i = digits - 1; num < min && 0 <= i; i--)
                {
                    val1 = GetDigit(num, i);
                    min1 = GetDigit(min, i);
                    for (temp1 = 0; temp1 < i; temp1++)
                    {
                        val1 *= 10;
                        min1 *= 10;
                    }
                    if (val1 < min1)
                    {
                        num = num - val1 + min1;
                    }
                }
            }
            if (max < num)
            {
                for (; maxDigits < digits; digits--)
                    num /= 10;

                // As in the lower-bound loop, adjusting stops once num is within max.
                for (j = digits - 1; max < num && 0 <= j; j--)
                {
                    val2 = GetDigit(num, j);
                    max2 = GetDigit(max, j);
                    for (temp2 = 0; temp2 < j; temp2++)
                    {
                        val2 *= 10;
                        max2 *= 10;
                    }
                    if (max2 < val2)
                    {
                        num = num - val2 + max2;
                    }
                }
            }
        }

        /// <summary>
        /// Uses LINQ, which throws InvalidOperationException when no values are passed.
        /// </summary>
        public static float Max(params float[] values) {
            return values.Max();
        }
        public static float Min(params float[] values) {
            return values.Min();
        }
    }
}
