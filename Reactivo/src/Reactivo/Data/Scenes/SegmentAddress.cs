/*
 * Identifies a segment by its curve ID and segment index. Equality compares values, so two
 * separate instances holding the same pair are equal. A new address has curve ID 0 and index -1.
 */
using System;
using ValneVio.Xml;
using ValneVio.Mathematics;

namespace Reactivo.Data.Scenes
{
	public class SegmentAddress : IEquatable<SegmentAddress>
	{
		[XmlStclSerialized(SaveName = "curveID")]
		uint curveID = default;
		[XmlStclSerialized(SaveName = "segmentIndex")]
		int segmentIndex = -1;

		public SegmentAddress() { }

		public SegmentAddress(uint curveID, int segmentIndex)
		{
			this.curveID = curveID;
			this.segmentIndex = segmentIndex;
		}
		/// <summary>
		/// Two nulls compare equal and a single null compares unequal; every other case defers to
		/// Equals.
		/// </summary>
		public static bool operator == (SegmentAddress obj1, SegmentAddress obj2)
		{
			if (ReferenceEquals(obj1, obj2))
			{
				return true;
			}

			//Check whether the current object is null
			if (ReferenceEquals(obj1, null))
			{
				return false;
			}

			//Check whether the compare object is null.
			if (ReferenceEquals(obj2, null))
			{
				return false;
			}

			//Check whether the objects are the same  
			return obj1.Equals(obj2);
		}

		public static bool operator != (SegmentAddress obj1, SegmentAddress obj2)
		{
			return !(obj1 == obj2);
		}

		/// <summary>
		/// Unlike ==, this returns false when both arguments are null.
		/// </summary>
		public static bool Compare(SegmentAddress sa1, SegmentAddress sa2)
		{
			if (sa1 == null || sa2 == null)
				return false;

			return sa1.curveID == sa2.curveID && sa1.segmentIndex == sa2.segmentIndex;
		}

		#region accessible
		public int SegmentIndex
		{
			get => segmentIndex;
			set => segmentIndex = value;
		}

		public uint CurveID
		{
			get => curveID;
			set => curveID = value;
		}

		public SegmentAddress Clone()
		{
			return new SegmentAddress() { segmentIndex = segmentIndex, curveID = curveID };
		}

		#endregion

		#region implement IEquatable<T>
		/// <summary>
		/// The null check goes through operator ==, which returns before it calls Equals when other
		/// is null, so the two don't recurse.
		/// </summary>
		public bool Equals(SegmentAddress other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			if (SegmentIndex.Equals(other.SegmentIndex))
				return CurveID.Equals(other.CurveID);
	
			return false;
		}
		#endregion

		public override bool Equals(object obj) => Equals(obj as SegmentAddress);
		/// <summary>
		/// For curve ID 2 and index 5 this gives (2 * 397) ^ 5 = 794 ^ 5 = 799, because
		/// multiplication binds tighter than XOR.
		/// </summary>
		public override int GetHashCode() => curveID.GetHashCode() * 397 ^ SegmentIndex.GetHashCode();
		public override string ToString()
		{
			return $"curveID:{curveID}, segID:{segmentIndex}";
		}
	}
}
