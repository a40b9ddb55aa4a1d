/*
 * Finds LED devices on the local network. It takes each local IPv4 address in the 192.168.100.x
 * range, sends a "LEDN" broadcast from that address through Broadcast.SendBroadcastOnLocal2, and
 * collects the replies. The first address that gets any reply ends the search. Each reply that is
 * 16 bytes long and starts with the four checked marker bytes gives one device ID from its last
 * byte, and the IDs are returned sorted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ValneVio.Ethernet;

namespace ValneVio.LEDNET
{
    public static class LNETSearch
    {
        private static bool IsGoodIP(IPAddress address)
        {
            string[] bytes = address.ToString().Split('.');
            if (bytes.Length == 4 && bytes[0] == "192" && bytes[1] == "168" && bytes[2] == "100")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Lazily yields the host's IPv4 addresses that pass IsGoodIP, resolving the host name
        /// through DNS again on each enumeration.
        /// </summary>
        static IEnumerable Legal()
        {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    if (IsGoodIP(ip))
                    {
                        yield return ip;
                    }
                }
            }
        }

        /// <summary>
        /// V paketu získáme ID připojených LED
        /// </summary>
        /// <returns>Pole ID nebo null v případě chyby</returns>

        public static List<byte> FindDALDARELEthernets2()
        {
            List<byte[]> rec = null;
            foreach (IPAddress localIP in LNETSearch.Legal())
            {
                if (localIP == null)
                {
                    break;
                }

                rec = null;
               
                // A failed send returns null for the whole search, even if other local addresses
                // were never tried.
                if (!Broadcast.SendBroadcastOnLocal2(localIP, 25000, "LEDN", out rec, 5000))
                {
                    return null;
                }
                // Stops at the first address that got replies; otherwise the next address's result
                // overwrites rec.
                if (rec.Count > 0)
                    break;
            }

            // With no qualifying local address the loop never runs, so the result is an empty list
            // rather than null.
            if (rec == null)
                rec = new List<byte[]>();

            List<byte> lst = new List<byte>();
            foreach (byte[] b in rec)
            {
                if (b.Length == 16)
                {
                    if (b[0] == 0x4c && b[1] == 0x45 && b[2] == 0x44 && b[3] == 0x4e)
                    {
                        // The last byte of the 16-byte reply is taken as the device ID.
                        lst.Add(Convert.ToByte(b[15]));
                    }
                }
            }

            lst.Sort();

            return lst;
        }

    }
}
