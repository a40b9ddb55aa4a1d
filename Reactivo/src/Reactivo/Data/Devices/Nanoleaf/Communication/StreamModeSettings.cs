/*
 * Holds stream-control address, port and protocol as strings. IP and Port parse the text on every
 * read, so text that is not a valid address or integer makes that getter throw, as IPAddress.Parse
 * and int.Parse do.
 */
using System.Net;

namespace Reactivo.Data.Devices.Nanoleaf.Communication
{
    internal class StreamModeSettings
    {
        public string streamControlIpAddr = string.Empty;
        public string streamControlPort = string.Empty;
        public string streamControlProtocol = string.Empty;

        public StreamModeSettings()
        {
        }

        public IPAddress IP
        {
            get
            {
                return IPAddress.Parse(streamControlIpAddr);
            }
        }

        public int Port
        {
            get
            {
                return int.Parse(streamControlPort);
            }
        }
    }
}
