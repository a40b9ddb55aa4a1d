/*
 * Lists the local host's IPv4 addresses that lie in the 192.168.100.x subnet. GetIPEnumerator
 * resolves the host name through DNS, keeps only InterNetwork addresses and passes each to
 * CheckIPAddress, which compares the dotted text one part at a time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
namespace ValneVio.LEDNET3
{
    public static class LEC3Search
    {
        static System.Collections.IEnumerable GetIPEnumerator()
        {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (CheckIPAddress(ip))
                    {
                        yield return ip;
                    }
                }
            }
        }
        static private bool CheckIPAddress(IPAddress address)
        {
            string[] splitted = address.ToString().Split('.');
            if (splitted.Length == 4 && splitted[0] == "192" && splitted[1] == "168" && splitted[2] == "100")
                return true;
            return false;
        }
    }
}
