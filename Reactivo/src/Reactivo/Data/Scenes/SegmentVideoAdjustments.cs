/*
 * Pairs a segment address with that segment's video adjustments, both serialized. Clone copies
 * each part, so the copy shares neither.
 */
using ValneVio.Xml;

namespace Reactivo.Data.Scenes
{
	public class SegmentVideoAdjustments
	{
		[XmlStclSerialized(SaveName = "SegAdd")]
		SegmentAddress sa = new SegmentAddress();

		[XmlStclSerialized(SaveName = "vidAdj")]
		VideoAdjustments vidAdj = new VideoAdjustments();

		#region accessible

		public VideoAdjustments VidAdj
		{
			get => vidAdj;
			set => vidAdj = value;
		}

		internal SegmentAddress Address
		{
			get => sa;
			set => sa = value;
		}

		#endregion

		public SegmentVideoAdjustments Clone()
		{
			return new SegmentVideoAdjustments() { Address = sa.Clone(), vidAdj = vidAdj.Clone() };
		}
	}
}
