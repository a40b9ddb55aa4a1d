using System;
using System.Linq;
using System.Xml;

using ValneVio.Mathematics;
using ValneVio.Xml;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Time in relative form.
    /// </summary>
    public class RelativeTime : IComparable
    {
        /// <summary>
        /// precision (intern)
        /// </summary>
        public const int IntAccuracy = 1000000;
        /// <summary>
        /// time, in arbitrary scale 0-IntAccuracy, so 0...1 
        /// of total time of displayed resource
        /// </summary>
        private int timeValue;
        /// <summary>
        /// default constructor
        /// </summary>
        public RelativeTime()
        {
        }
        /// <summary>
        /// constructor from float
        /// </summary>
        public RelativeTime(float t)
        {
            // Input is clamped to 0..1 before scaling, so 1.5f stores IntAccuracy and -0.2f stores
            // 0.
            MathUtils.PutToRange(ref t, 0f, 1f);
            this.timeValue = RelativeTime.FloatToInt(t);
        }
        /// <summary>
        /// constructor from int
        /// </summary>
        public RelativeTime(int t)
        {
            this.timeValue = t;
            // Clamped to 0..IntAccuracy, so the value always stays inside the full range.
            MathUtils.PutToRange(ref timeValue, 0, IntAccuracy);
        }
        /// <summary>
        /// constructor from quotient 
        /// </summary>
        public RelativeTime(int part, int whole)
        {
            this.timeValue = 0;
            // Invalid quotients (negative values, part above whole, or a zero whole) leave the
            // value at 0.
            SetRelative(part, whole);
        }

        /// <summary>
        /// static method, saves time
        /// </summary>
        public static void SaveTiming(XmlSaveFile saveFile, XmlElement parent, string elemName, RelativeTime RelativeTime)
        {
            XmlElement parElem = saveFile.XmlDoc.CreateElement(elemName);
            RelativeTime.Save(saveFile, parElem);
            parent.AppendChild(parElem);
        }
        /// <summary>
        /// static method, tries to load time
        /// </summary>
        /// <returns>whether parent node matches</returns>
        public static bool TryToLoad(XmlLoadFile loadFile, XmlNode parent, string elemName, ref RelativeTime RelativeTime)
        {
            if (parent.Name != elemName)
            {
                return false; // no Timing node found, no load
            }
            // Only the element name is checked here; Load then reports failure if no positive
            // Accuracy child is found.
            return RelativeTime.Load(loadFile, parent);
        }
        /// <summary>
        /// convert from integer to float representation
        /// </summary>
        public static float IntToFloat(int t)
        {
            return t / (float)IntAccuracy;
        }
        /// <summary>
        /// convert from float to integer representation
        /// </summary>
        public static int FloatToInt(float t)
        {
            // The cast truncates, and float precision limits the result; 0.5f gives 500000.
            int result = (int)(t * (float)IntAccuracy);
            return result;
        }
        /// <summary>
        /// conversion to float
        /// </summary>
        public static explicit operator float(RelativeTime t)
        {
            var result = t.timeValue / (float)IntAccuracy;
            return result;
        }
        /// <summary>
        /// conversion to int
        /// </summary>
        public static explicit operator int(RelativeTime t)
        {
            int result = t.timeValue;
            return result;
        }
        /// <summary>
        /// conversion from int
        /// </summary>
        public static implicit operator RelativeTime(int t)
        {
            RelativeTime result = new RelativeTime(t);
            return result;
        }
        /// <summary>
        /// conversion from float
        /// </summary>
        public static implicit operator RelativeTime(float t)
        {
            RelativeTime result = new RelativeTime(t);
            return result;
        }
        /// <summary>
        /// subtract operator (different - result should be in [0...1], however we
        /// can still subtract)
        /// </summary>
        public static RelativeTime operator -(RelativeTime left, RelativeTime right)
        {
            // The difference wraps around IntAccuracy instead of clamping: 0.2 minus 0.3 gives
            // 0.9.
            RelativeTime result = new RelativeTime(MathUtils.SafeModulo(left.timeValue - right.timeValue, IntAccuracy));
            return result;
        }
        /// <summary>
        /// add operator (different - result should be in [0...1], however we
        /// can still add)
        /// </summary>
        public static RelativeTime operator +(RelativeTime left, RelativeTime right)
        {
            // The sum wraps as well: 0.7 plus 0.5 gives 0.2. A sum of exactly IntAccuracy wraps to
            // 0, so it is never the end value.
            RelativeTime result = new RelativeTime(MathUtils.SafeModulo(left.timeValue + right.timeValue, IntAccuracy));
            return result;
        }
        /// <summary>
        /// add operator
        /// </summary>
        public static RelativeTime operator +(RelativeTime left, int right)
        {
            RelativeTime result = new RelativeTime(MathUtils.SafeModulo(left.timeValue + right, RelativeTime.IntAccuracy));
            return result;
        }
        /// <summary>
        /// comparison operator
        /// </summary>
        public static bool operator <(RelativeTime left, RelativeTime right)
        {
            // Comparisons read the clamped Time property of the right operand, which holds the
            // same value as timeValue.
            return left.timeValue < right.Time;
        }
        /// <summary>
        /// comparison operator
        /// </summary>
        public static bool operator >(RelativeTime left, RelativeTime right)
        {
            return left.timeValue > right.Time;
        }
        /// <summary>
        /// comparison operator
        /// </summary>
        public static bool operator <=(RelativeTime left, RelativeTime right)
        {
            return left.timeValue <= right.Time;
        }
        /// <summary>
        /// comparison operator
        /// </summary>
        public static bool operator >=(RelativeTime left, RelativeTime right)
        {
            return left.timeValue >= right.Time;
        }
        /// <summary>
        /// comparison operator
        /// </summary>
        public static bool operator ==(RelativeTime left, RelativeTime right)
        {
            return left.timeValue == right.Time;
        }
        /// <summary>
        /// comparison operator
        /// </summary>
        public static bool operator !=(RelativeTime left, RelativeTime right)
        {
            // Operators dereference both operands, so comparing with null throws instead of
            // returning false.
            return !(left == right);
        }
        /// <summary>
        /// property: time (0...IntAccuracy)
        /// </summary>
        public int Time
        {
            get
            {
                return this.timeValue;
            }
            set
            {
                this.timeValue = value;
                MathUtils.PutToRange(ref timeValue, 0, IntAccuracy);
            }
        }
        /// <summary>
        /// returns if start time
        /// </summary>
        public bool IsStart()
        {
            return this.timeValue == 0;
        }
        /// <summary>
        /// returns if end (>= RelativeTime.IntAccuracy)
        /// </summary>
        public bool IsEnd()
        {
            // Only the exact upper bound counts as the end; the constructors and the setter clamp
            // to it, but arithmetic wraps it to 0.
            return this.timeValue == RelativeTime.IntAccuracy;
        }
        /// <summary>
        /// comparing by time value
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is RelativeTime))
            {
                throw new ArgumentException("obj");
            }
            RelativeTime casted = (RelativeTime)obj;
            if (this.timeValue < casted.timeValue)
            {
                return -1;
            }
            if (this.timeValue > casted.timeValue)
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// set relative to other value
        /// </summary>
        public void SetRelative(RelativeTime part, RelativeTime whole)
        {
            this.SetRelative(part.timeValue, whole.timeValue);
        }
        /// <summary>
        /// set relative to other value
        /// </summary>
        public void SetRelative(int part, int whole)
        {
            if (part < 0 || whole < 0 || part > whole || whole == 0)
            {
                this.timeValue = 0;
                return;
            }
            // Scales the quotient to 0..IntAccuracy; part 1 of whole 4 gives 250000. A float
            // intermediate loses precision for large values.
            this.timeValue = (int)(part / (float)(whole) * (float)(IntAccuracy));
        }
        /// <summary>
        /// gives relative precision (as integer) of quotient
        /// </summary>
        public static int GetRelative(int part, int whole)
        {
            if (part < 0 || whole < 0 || part > whole || whole == 0)
            {
                return 0;
            }
            return (int)(part / (float)(whole) * (float)(IntAccuracy));
        }
        /// <summary>
        /// comparison method
        /// </summary>
        public override bool Equals(object o)
        {
            // Null and objects that are not RelativeTime compare as not equal.
            RelativeTime other = o as RelativeTime;
            return !ReferenceEquals(other, null) && this.timeValue == other.timeValue;
        }
        /// <summary>
        /// get hash code
        /// </summary>
        public override int GetHashCode()
        {
            return this.timeValue;
        }
        /// <summary>
        /// clone - returns identical RelativeTime
        /// </summary>
        public RelativeTime Clone()
        {
            return new RelativeTime
            {
                timeValue = this.timeValue,
            };
        }
        /// <summary>
        /// saves timing
        /// </summary>
        public void Save(System.Xml.XmlDocument doc, System.Xml.XmlElement parent)
        {
            XmlUtils.AppendElement(doc, parent, "Timing", this.timeValue.ToString());
            // Accuracy is stored next to the value so Load can rescale files that were saved with
            // a different precision.
            XmlUtils.AppendElement(doc, parent, "Accuracy", RelativeTime.IntAccuracy.ToString());
        }
        /// <summary>
        /// save from map
        /// </summary>
        public void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent)
        {
            Save(saveFile.XmlDoc, parent);
        }
        /// <summary>
        /// loads timing from xml element
        /// </summary>
        public bool Load(System.Xml.XmlNode parent)
        {
            int part = 0;
            int whole = 0;
            foreach (XmlNode node in parent.ChildNodes)
            {
                // Every child is checked against both names, and the last matching Timing and
                // Accuracy children win.
                XmlUtils.TryToLoadInt(node, "Timing", 0, Int32.MaxValue, ref part);
                XmlUtils.TryToLoadInt(node, "Accuracy", 0, Int32.MaxValue, ref whole);
            }
            // A missing or zero Accuracy leaves the current value untouched and reports failure.
            if (whole <= 0)
            {
                return false; // wrong accuracy data
            }
            // The stored value is rescaled as part/whole; Timing 500 with Accuracy 1000 gives
            // 500000.
            SetRelative(part, whole);
            return true;
        }
        /// <summary>
        /// loads from map
        /// </summary>
        public bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            return Load(parent);
        }
        /// <summary>
        /// casting to string (for debug)
        /// </summary>
        public override string ToString()
        {
            return (this.timeValue / (float)(RelativeTime.IntAccuracy)).ToString();
        }
    }
}
