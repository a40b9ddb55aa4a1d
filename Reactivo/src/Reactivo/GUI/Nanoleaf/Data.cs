/*
 * Holds the list of Nanoleaf devices being edited; the setter replaces the whole list.
 */
using Reactivo.Data.Devices.Nanoleaf;
using System.Collections.Generic;

namespace Reactivo.GUI.Nanoleaf
{
	class Data
	{
		private List<NanoleafDevice> devices = new List<NanoleafDevice>();

		public Data()
		{

		}

		public List<NanoleafDevice> Devices
		{
			get { return devices; }
			set { devices = value; }
		}
	}
}
