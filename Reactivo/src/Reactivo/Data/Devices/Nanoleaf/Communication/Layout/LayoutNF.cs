/*
 * Panel layout of a Nanoleaf device: panel count, side length and one position entry per panel.
 * NanoleafHandler.GetLayout fills it from the device's JSON, and it can also be stored through the
 * XmlStclSerialized attribute.
 */
using ValneVio.Xml;
using System.Collections.Generic;

namespace Reactivo.Data.Devices.Nanoleaf.Communication.Layout
{
	public class LayoutNF
	{
		[XmlStclSerialized(SaveName = "NumPanels")]
		private int _numPanels;
		public int numPanels
		{
			get { return _numPanels; }
			set { _numPanels = value; }
		}

		[XmlStclSerialized(SaveName = "SideLength")]
		private int _sideLength;
		public int sideLength
		{
			get { return _sideLength; }
			set { _sideLength = value; }
		}

		[XmlStclSerialized(SaveName = "PositionData")]
		private List<PositionData> _positionData = new List<PositionData>();
		public List<PositionData> positionData
		{
			get { return _positionData; }
			set { _positionData = value; }
		}

		/// <summary>
		/// Makes a deep copy. When the source list is null, the copy keeps the empty list from the
		/// field initializer, so it never has a null list.
		/// </summary>
		public LayoutNF Clone()
		{
			LayoutNF nl = new LayoutNF() { _numPanels = this._numPanels, _sideLength = this._sideLength };
			if (this.positionData != null)
			{
				nl.positionData = new List<PositionData>();
				this.positionData.ForEach(pd => nl.positionData.Add(pd.Clone()));
			}
			return nl;
		}
	}
}
