/*
 * Finds a UDP port with no active listener by counting up from a seed: with listeners on 5000 and
 * 5001, a seed of 5000 yields 5002.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ValneVio.Ethernet
{
    public static class SocketUtils
    {
        public static int GetFreeUDPPort(int seed)
        {
            while (IPGlobalProperties.GetIPGlobalProperties()
                    .GetActiveUdpListeners().Where(x => x.Port == seed).Count() > 0)
            {
                seed++;
            }
            return seed;
        }
    }
}
