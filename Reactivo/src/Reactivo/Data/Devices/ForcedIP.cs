/*
 * Pairs a device serial with an IP address, persisted under the save names Serial and IPAddress.
 */
using ValneVio.Xml;

namespace Reactivo.Data.Devices
{
	public class ForcedIP
	{
		[XmlStclSerialized(SaveName = "Serial")]
		int serial;
		[XmlStclSerialized(SaveName = "IPAddress")]
		string ipAddress;

		public ForcedIP() { }

		public int Serial
		{
			get { return serial; }
			set { serial = value; }
		}

		public string IPAddress
		{
			get { return ipAddress; }
			set { ipAddress = value; }
		}

		public ForcedIP Clone()
		{
			return new ForcedIP() { serial = this.serial, ipAddress = this.ipAddress };
		}
	}
}
