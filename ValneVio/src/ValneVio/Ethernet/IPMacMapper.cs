/*
 * Looks up IPv4 and MAC address pairs from the output of the system arp -a command. The first
 * lookup runs the command, reads every output line and parses each non-empty line into an ArpEntry
 * held in a static list. Every later lookup, in either direction, reuses that list, so changes to
 * the ARP table after the first call are not seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace ValneVio.Ethernet
{
    public static class IPMacMapper
    {
        private static List<ArpEntry> _PIPMacPair;

        /// <summary>
        /// Starts the command with no window and with stdout redirected, then returns the output
        /// reader. The process object is not kept, and the caller reads until end of stream.
        /// </summary>
        private static StreamReader ExecuteTerminalCommand(string cmd, string _args)
        {
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow  = true,
                WindowStyle     = System.Diagnostics.ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                 
                RedirectStandardOutput = true,
                FileName = cmd,
                Arguments = _args
            };

            return Process.Start(startInfo).StandardOutput;
        }

        private static void FillDictIPMacPairIfNot()
        {
            // The null check means parsing happens once per process. An empty result is a non-null
            // empty list, so it is not retried either.
            if (_PIPMacPair != null) { return; }

            var streamReader = ExecuteTerminalCommand("arp", "-a");
            var lines = new List<string>();
            while (!streamReader.EndOfStream)
            {
                string line = streamReader.ReadLine().Trim();
                lines.Add(line);
            }

            _PIPMacPair = lines
                .Where(x => !string.IsNullOrEmpty(x) && !(x.Contains("No ARP entries found") || x.Contains("No ARP Entries Found.")))
                .Select(x => 
                {
                    // Columns are separated by runs of spaces, so RemoveEmptyEntries leaves the
                    // address at index 0 and the physical address at index 1.
                    string[] splitedPair = x.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    ArpEntry oneMapper = new ArpEntry();

                    oneMapper.SetIpAddress(splitedPair[0].Trim()); // first value is IPV4
                    oneMapper.SetMacAddress(splitedPair[1].Trim()); // second value is MAC addr
                    return oneMapper;
                })
                .ToList();
        }

        /// <summary>
        /// Search for mac address if ARP table contains
        /// </summary>
        /// <param name="macAddress">MAC address as listed in the ARP table</param>
        public static string FindIPFromMacAddress(string macAddress)
        {
            FillDictIPMacPairIfNot();
            
            // SingleOrDefault returns null when nothing matches and throws
            // InvalidOperationException when two entries share the MAC. The comparison is exact
            // and case-sensitive, so the argument must use the table's own format.
            var arp = _PIPMacPair.SingleOrDefault(x => x.GetMacAddress() == macAddress);
            if (arp == null) { return null; }
            return arp.GetIpAddress();
        }

        /// <summary>
        /// Search for IP ARP table
        /// </summary>
        public static string FindMacFromIPAddress(string ip)
        {
            FillDictIPMacPairIfNot();

            var arp = _PIPMacPair.SingleOrDefault(x => x.GetIpAddress() == ip);
            if (arp == null) { return null; }
            return arp.GetMacAddress();
        }

        private sealed class ArpEntry
        {
            private string IPAddress;
            private string MacAddress;

            public string GetIpAddress()
            {
                return IPAddress;
            }

            public void SetIpAddress(string value)
            {
                IPAddress = value;
            }

            public string GetMacAddress()
            {
                return MacAddress;
            }

            public void SetMacAddress(string value)
            {
                MacAddress = value;
            }
        }

    }
}
