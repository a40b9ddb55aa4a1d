/*
 * Holds one device's serial, output number, address and channel list; the frame dispatcher matches
 * entries to its outputs by serial and output number and connects them with these values. ToString
 * gives a short one-line summary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

internal sealed class DeviceEntry
{
    private int serial;

    private int output;

    private List<int> channels;

    private IPAddress address;

    /// <summary>
    /// False when the channel list is null as well as when it is empty.
    /// </summary>
    public bool HasChannels()
    {
        if (GetChannels() != null)
        {
            return GetChannels().Count > 0;
        }
        return false;
    }

    public int Serial
    {
        get
        {
            return serial;
        }
        set
        {
            serial = value;
        }
    }

    public int Output
    {
        get
        {
            return output;
        }
        set
        {
            output = value;
        }
    }

    public List<int> GetChannels()
    {
        return channels;
    }
    public void SetChannels(List<int> value)
    {
        channels = value;
    }

    public IPAddress GetAddress()
    {
        return address;
    }
    public void SetAddress(IPAddress value)
    {
        address = value;
    }

    /// <summary>
    /// Leaves out a null address, an output of 0 and a null or empty channel list, and prints the
    /// channel count rather than the channels: serial 12, output 2 and three channels give "12
    /// Output:2 LightIDs:3".
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(Serial.ToString());
        if (GetAddress() != null)
        {
            builder.Append(' ');
            builder.Append(GetAddress().ToString());
        }
        if (Output != 0)
        {
            builder.Append(" Output:");
            builder.Append(Output.ToString());
        }
        if (GetChannels() != null)
        {
            if (GetChannels().Count > 0)
            {
                builder.Append(" LightIDs:");
                builder.Append(GetChannels().Count.ToString());
            }
        }
        return builder.ToString();
    }
}
