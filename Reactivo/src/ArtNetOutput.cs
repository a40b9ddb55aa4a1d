/*
 * Sends device frames as Art-Net packets over UDP to one destination. Connect opens a socket bound
 * to a free local port and records the destination with port 6454. SendFrame splits a frame into
 * packets via ArtNetFrameBuilder and can relabel each packet's universe from the universes list.
 * Disconnect closes the socket, after which SendFrame does nothing until Connect succeeds again.
 */
using Reactivo.Data.Devices;
using Reactivo.Data.Frames;
using ValneVio.Ethernet;
using ValneVio.SystemUtils;
using System.Collections.Generic;
using System.Net;
using System.Text;

internal sealed class ArtNetOutput
{
	private DeviceIdentifier device;
	private IPAddress destination;
	private StclUDPSocket socket;
	private IPEndPoint endPoint;
	private readonly ArtNetFrameBuilder artPartitioner = new ArtNetFrameBuilder();
	private readonly List<int> universes = new List<int>();

	public DeviceIdentifier GetDeviceIdentifier()
	{
		return device;
	}

	public void SetDeviceIdentifier(DeviceIdentifier value)
	{
		device = value;
	}

	public IPAddress GetIpAddress()
	{
		return destination;
	}

	private void SetIpAddress(IPAddress value)
	{
		destination = value;
	}

	public List<int> GetUniverses()
	{
		return universes;
	}

	public bool Connect(IPAddress dest)
	{
		// When already connected to the same address, the existing socket is kept and nothing is
		// rebound.
		if (socket != null && dest.Equals(GetIpAddress()))
		{
			return true;
		}
		Disconnect();
		endPoint = new IPEndPoint(dest, 6454);
		socket = new StclUDPSocket();
		// On bind failure the socket is dropped and false is returned; the recorded destination is
		// not updated.
		if (!socket.Bind(IPAddress.Any, SocketUtils.GetFreeUDPPort(10000), false))
		{
			EZLogger.Error(StringTable.GetString(1176697414));
			socket = null;
			return false;
		}
		SetIpAddress(dest);
		return true;
	}

	public void Disconnect()
	{
		if (socket == null)
		{
			return;
		}
		socket.Close();
		socket = null;
	}

	public void SendFrame(DeviceFrame DevFrame, byte DMXPort)
	{
		if (socket == null)
		{
            return;
        }

        var list = artPartitioner.BuildPackets(DevFrame, DMXPort);
		for (var i = 0; i < list.Count; i++)
		{
			var aop = list[i];
			// With a non-empty universes list, packet i is stamped with universes[i] and packets
			// past the list's end are not sent, e.g. 3 packets and 2 universes send only the first
			// two. An empty list keeps the universes set by the builder.
			if (universes != null && universes.Count > 0)
			{
				if (i >= universes.Count)
				{
					return;
				}
				aop.Universe = (ushort)universes[i];
			}
			do
			{
			} while (!socket.Send(aop.BA.Array, 0, aop.BA.UsedLength, endPoint));
		}
	}
	public override string ToString()
	{
		var sb = new StringBuilder();
		sb.Append(GetDeviceIdentifier().Serial.ToString());
		if (GetIpAddress() != null)
		{
			sb.Append(StringTable.GetString(1176697381) + GetIpAddress().ToString());
		}
		if (GetDeviceIdentifier().Output != 0u)
		{
			sb.Append(StringTable.GetString(1176694287) + GetDeviceIdentifier().Output.ToString());
		}
		if (universes != null && universes.Count != 0)
		{
			sb.Append(StringTable.GetString(1176697373) + universes.Count.ToString());
		}
		return sb.ToString();
	}
}
