/*
 * Lists the machine's wired and wireless adapters with their IPv4 addresses, and adds a secondary
 * IPv4 address to a chosen adapter on Windows. Discovery uses NetworkInterface, while address
 * checks and static assignment use the WMI class Win32_NetworkAdapterConfiguration; both match
 * adapters by description. ChangeIPAddressOfAdapter checks the current addresses with GetIP,
 * deletes the address it recorded last time, then runs a netsh script or a single elevated netsh
 * command. It then confirms the result with CheckAdapterIP. The direct netsh path stores its
 * address in two static fields, which ClearAddedNetworkAddress reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq; 
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace ValneVio.Ethernet
{
    /// <summary>
    /// Value-type snapshot of one adapter, built by GetAvailableNetworks. AllIPAddrs hands out the
    /// stored list itself, so changes made through it show in every copy of the struct.
    /// </summary>
    public struct NetworkAdapter
    {
        private List<IPAddress> allIPAddrs;
        private string adapterName;
        private string description;
        private Connection connection;

        public NetworkAdapter(List<IPAddress> listOfIps, string adapterName, string description, Connection isConnected)
        {
            // The list is copied because GetAvailableNetworks clears and reuses the same list for
            // the next adapter right after constructing this value.
            allIPAddrs = new List<IPAddress>(listOfIps);
            this.adapterName = adapterName;
            connection = isConnected;
            this.description = description;
        }

        public List<IPAddress> AllIPAddrs
        {
            get { return allIPAddrs; }
        }

        public string IpsToString
        {
            get
            {
                string result = string.Empty;
                for (int i = 0; i < allIPAddrs.Count; i++)
                {
                    result = result + allIPAddrs[i];
                    if (i != allIPAddrs.Count - 1)
                    {
                        result += ", ";
                    }
                }
                return result;
            }
        }

        public string AdapterName
        {
            get { return adapterName; }
        }

        public string Description
        {
            get { return description; }
        }

        public Connection Connection
        {
            get { return connection; }
        }
    }

    public class NetworkAdapters
    {
        public NetworkAdapters() { }

        static string _CurAddedIPAddr = string.Empty;
        static string _CurAddedIPAdapterName = string.Empty;

        /// <summary>
        /// Return all network
        /// </summary>
        public static List<NetworkAdapter> GetAvailableNetworks()
        {
            // Returns null rather than an empty list when no adapter qualifies;
            // GetAvailableValidNetworks turns that into an empty list.
            List<NetworkAdapter> NetList = new List<NetworkAdapter>();

            List<IPAddress> listOfIps = new List<IPAddress>();
            // These accumulators live outside the loop. The name and description are overwritten
            // by each matching adapter, but all four are reset only after an entry is added.
            string     adapterName = null;
            string     description = null;
            Connection isConnected = Connection.disconnected;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in nics)
            {
                // Only Ethernet, Wi-Fi, Gigabit and 3-megabit Ethernet types are collected;
                // loopback, tunnel and other types are skipped.
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet3Megabit)
                {
                    adapterName = adapter.Name;
                    description = adapter.Description;

                    if (adapter.OperationalStatus == OperationalStatus.Up)
                        isConnected = Connection.connected;

                    foreach (UnicastIPAddressInformation uniIpInfo in
                             adapter.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 unicast addresses are kept, so an adapter with only IPv6
                        // addresses is never listed.
                        if (uniIpInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            listOfIps.Add(uniIpInfo.Address);
                    }
                }

                // An entry is added only when the adapter has at least one IPv4 address.
                if (listOfIps.Count != 0 && adapterName != null)
                {
                    NetList.Add(new NetworkAdapter(listOfIps, adapterName, description, isConnected));

                    listOfIps.Clear();
                    adapterName = null;
                    description = null;
                    isConnected = Connection.disconnected;
                }
            }

            return NetList.Count == 0 ? null : NetList;
        }

        public static List<NetworkAdapter> GetAvailableValidNetworks()
        {
            // Copies every entry without filtering. The only difference from GetAvailableNetworks
            // is that it returns an empty list instead of null.
            List<NetworkAdapter> wholeList = GetAvailableNetworks();
            List<NetworkAdapter> validList = new List<NetworkAdapter>();
            if (wholeList == null)
                return validList;

            foreach (var item in wholeList)
            {
                validList.Add(item);
            }

            return validList;
        }

        public static bool ChangeIPAddressOfAdapter(string nicDescription, string ipAddress, string subnetMask = "255.255.255.0")
        {
            string[] ipAdresses, subnets, gateways, dnses;
            // Fails when WMI reports no IP-enabled adapter with this exact description.
            if (!GetIP(nicDescription, out ipAdresses, out subnets, out gateways, out dnses))
                return false;

            // If IP is already set then return
            bool bAlreadySet = false;
            if (ipAddress != null)
            {
                var splitedNewIP = ipAddress.Split('.');
                for (int i = 0; i < ipAdresses.Length; i++)
                {
                    var splitedOneIP = ipAdresses[i].Split('.');
                    if (splitedOneIP.Length == 4 && 
                        splitedOneIP[0] == splitedNewIP[0] && 
                        splitedOneIP[1] == splitedNewIP[1] && 
                        splitedOneIP[2] == splitedNewIP[2])
                    {
                        bAlreadySet = true;
                        break;
                    }
                }
            }
            if (bAlreadySet)
                return true;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface adapterTarget = null;
            foreach (NetworkInterface item in nics)
            {
                // Matches on Description, the same key that GetIP and CheckAdapterIP use with WMI.
                if (item.Description == nicDescription)
                {
                    adapterTarget = item;
                    break;
                }
            }
            
            if (adapterTarget == null)
                return false;

            // Both values must consist only of digits and dots and must parse as an address. This
            // limits the text that reaches netsh arguments and script lines to that character set.
            if (!IsPlainIPv4(ipAddress) || !IsPlainIPv4(subnetMask))
                return false;

            // Remove previously added ip address
            ClearAddedNetworkAddress();

            // Fall back to adding the address directly when the netsh script is not applied
            if (!AddSmallIPAddrNetsh(ipAddress, subnetMask, adapterTarget))
            {
                // This path runs when the script path returns false, which happens only when the
                // adapter lists no DHCP server.
                AddSmallIPAddrWMI(ipAddress, subnetMask, adapterTarget);
            }

            string foundIP;
            // Success is judged by re-reading WMI: the result is true if any adapter address now
            // shares the first three octets with the requested one.
            return CheckAdapterIP(nicDescription, ipAddress, out foundIP);
        }

        private static bool IsPlainIPv4(string value)
        {
            IPAddress parsed;
            return value != null && value.All(ch => char.IsDigit(ch) || ch == '.') && IPAddress.TryParse(value, out parsed);
        }

        private static bool IsWinServerOrVistaOrBetter()
        {
            var os = Environment.OSVersion;
            // NT platform with major version 6 or higher selects the newer netsh syntax and the
            // elevated launch in AddSmallIPAddrNetsh.
            return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
        }

        private static bool AddSmallIPAddrNetsh(string requiredIPNet, string subnetMask, NetworkInterface adapter)
        {
            IPInterfaceProperties adapterProperties = adapter.GetIPProperties();

            // Returning false here sends ChangeIPAddressOfAdapter to AddSmallIPAddrWMI.
            if (adapterProperties.DhcpServerAddresses.Count == 0)
            {
                return false;
            }

            // Select the first valid ipv4 address from network adapter
            var netAdapterIPv4prop = adapterProperties.UnicastAddresses.Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();

            // Assumes the adapter has an IPv4 address, a gateway and at least one DNS server;
            // otherwise the lines below throw.
            var currentIP   = netAdapterIPv4prop.Address;           // get current ip
            var subnetMask_ = netAdapterIPv4prop.IPv4Mask;          // get sub net mask

            var gateway = adapterProperties.GatewayAddresses.First().Address;
            
            // DNS
            var dnsList = new List<IPAddress>();
            foreach (var item in adapterProperties.DnsAddresses)
            {
                dnsList.Add(item);
            }

            var tmpData_ = "1280fcccb4b805ee880e9831aa1ff9b340ff7d76eb44643fcdcda26f3c1be2cd";

            // The script path is relative to the current working directory, not to the
            // executable's folder.
            string tempFileName = @".\tmp\netsh-" + tmpData_ + ".cfg";
            string cfgText;

            // Check OS. Windows server and better are not affected
            if (!IsWinServerOrVistaOrBetter())
            {
                // The script re-applies the adapter's current address, mask, gateway and DNS as
                // static settings, then adds the requested address as a second one. At most the
                // first two DNS servers are carried over. The older syntax sets the gateway and
                // the first DNS server on separate lines.
                cfgText = "interface ip set address \"" + adapter.Name + "\" static " + currentIP + " " + subnetMask_ +
                          "\ninterface ip set address \"" + adapter.Name + "\" gateway=" + gateway +
                          "\ninterface ip set dns \"" + adapter.Name + "\" static " + dnsList[0] +
                          (dnsList.Count > 1 ? "\ninterface ip add dns \"" + adapter.Name + "\" " + dnsList[1] : "") +
                          "\ninterface ip add address \"" + adapter.Name + "\" " + requiredIPNet + " " + subnetMask;
            }
            else
            {
                // On version 6 and later, the gateway is part of the set address line and DNS
                // servers are appended with add dns.
                cfgText = "interface ip set address \"" + adapter.Name + "\" static " + currentIP + " " + subnetMask_ + " " + gateway +
                               "\ninterface ip add dns \"" + adapter.Name + "\" " + dnsList[0] +
                               (dnsList.Count > 1 ? "\ninterface ip add dns \"" + adapter.Name + "\" " + dnsList[1] : "") +
                               "\ninterface ip add address \"" + adapter.Name + "\" " + requiredIPNet + " " + subnetMask;
            }

            if(!Directory.Exists(@".\tmp"))
            {
                Directory.CreateDirectory(@".\tmp");
            }
            if (File.Exists(tempFileName))
            {
                File.Delete(tempFileName);
            }

            using (var fs = File.Create(tempFileName, 1024))
            {
                // GetBytes returns only the encoded text; the byte-order-mark setting of the
                // encoding does not add a preamble here.
                var content = new UTF8Encoding(true).GetBytes(cfgText);
                fs.Write(content, 0, content.Length);
            }

            // Invoke batch file
            if (!IsWinServerOrVistaOrBetter())
            {
                // On older systems netsh runs without elevation or shell execute, and the script
                // file is left in place.
                Process.Start(@"netsh", @"exec " + tempFileName).WaitForExit();
            }
            else
            {
                var setNetProcess = new Process();
                // Verb runas together with UseShellExecute requests elevation, which can show a
                // consent prompt. The script is deleted only after netsh exits.
                setNetProcess.StartInfo = new ProcessStartInfo
                {
                    Verb = "runas",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "netsh.exe",
                    Arguments = "exec " + tempFileName
                };

                setNetProcess.Start();
                setNetProcess.WaitForExit();
                File.Delete(tempFileName);
            }

            // Returns true whenever netsh was launched. Its exit code is not read; the outcome is
            // checked afterwards by CheckAdapterIP.
            return true;
        }

        private static void AddSmallIPAddrWMI(string ipAddress, string subnetMask, NetworkInterface adapter)
        {
            var nicConfigArgs = new ProcessStartInfo();
            nicConfigArgs.UseShellExecute = true;
            nicConfigArgs.Verb = "runas";
            nicConfigArgs.FileName = "netsh.exe";
            nicConfigArgs.Arguments = "interface ip add address " + '"' + adapter.Name + '"' + "  " + ipAddress + " " + subnetMask;
            nicConfigArgs.CreateNoWindow = true;

            var process = Process.Start(nicConfigArgs);
            process.WaitForExit();

            // Recording the address and the adapter name lets ClearAddedNetworkAddress delete
            // exactly this address later. Only this method sets these fields.
            _CurAddedIPAddr = ipAddress;
            _CurAddedIPAdapterName = adapter.Name;
        }

        public static void ClearAddedNetworkAddress()
        {
            // Nothing was recorded, so there is no address to delete.
            if (string.IsNullOrEmpty(_CurAddedIPAdapterName) && string.IsNullOrEmpty(_CurAddedIPAddr))
                return;

            var nicConfigArgs = new ProcessStartInfo();
            nicConfigArgs.UseShellExecute = true;
            nicConfigArgs.Verb = "runas";
            nicConfigArgs.FileName = "netsh.exe";
            nicConfigArgs.Arguments = "interface ip delete address " + '"' + _CurAddedIPAdapterName + '"' + " "  + _CurAddedIPAddr;
            nicConfigArgs.CreateNoWindow = true;

            var process = Process.Start(nicConfigArgs);
            process.WaitForExit();

            // The fields are cleared after netsh exits, so a second call does nothing.
            _CurAddedIPAdapterName = string.Empty;
            _CurAddedIPAddr = string.Empty;
        }

        public static bool CheckAdapterIP(string nicDescription, string requiredIPNet, out string foundIP)
        {
            foundIP = null;
            string[] ipAdresses, subnets, gateways, dnses;
            if (!GetIP(nicDescription, out ipAdresses, out subnets, out gateways, out dnses))
                return false;

            if (requiredIPNet == null)
                 return false;

            string[] splitedSearchIP = requiredIPNet.Split('.');
            for (int i = 0; i < ipAdresses.Length; i++)
            {
                var splitedOneIP = ipAdresses[i].Split('.');
                if (splitedOneIP.Length >= 3 &&
                    splitedSearchIP[0] == splitedOneIP[0] &&
                    splitedSearchIP[1] == splitedOneIP[1] &&
                    splitedSearchIP[2] == splitedOneIP[2])
                {
                    foundIP = ipAdresses[i];
                    break;
                }
            }

            return foundIP != null;
        }

        public static bool GetIP(string nicDescription, out string[] ipAdresses, out string[] subnets, out string[] gateways, out string[] dnses)
        {
            ipAdresses = null;
            subnets = null;
            gateways = null;
            dnses = null;

            // Enumerates the WMI instances and stops at the first one that is IP-enabled and whose
            // Description equals the argument exactly. The four arrays come straight from its
            // properties.
            var mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
            var mo = mc.GetInstances();
            foreach (System.Management.ManagementObject item in mo)
            {
                if ((bool)item["IPEnabled"] == true && item["Description"].Equals(nicDescription))
                {
                    ipAdresses = (string[])item["IPAddress"];
                    subnets = (string[])item["IPSubnet"];
                    gateways = (string[])item["DefaultIPGateway"];
                    dnses = (string[])item["DNSServerSearchOrder"];
                    return true;
                }
            }
            return false;
        }

        public static bool SetIP(string description, string ipAddress, string subnetMask)
        {
            // Calls the WMI EnableStatic method on the first IP-enabled adapter with a matching
            // description, replacing its addresses with exactly one address and mask.
            // ChangeIPAddressOfAdapter does not use this method.
            var mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
            var adapters = mc.GetInstances();
            foreach (System.Management.ManagementObject item in adapters)
            {
                if ((bool)item["IPEnabled"] == false)
                    continue;

                if (!item["Description"].Equals(description))
                    continue;

                try
                {
                    var setIp = item.GetMethodParameters("EnableStatic");
                    var adapterProperties = setIp.Properties;
                    var oldIV4Adresses = (string[])setIp["IPAddress"];
                    foreach (System.Management.PropertyData p in setIp.Properties)
                    {
                        string value = p.ToString();
                    }
                    setIp["IPAddress"] = new string[] { ipAddress };
                    setIp["SubnetMask"] = new string[] { subnetMask };
                    var res = item.InvokeMethod("EnableStatic", setIp, null);
                    // An empty result breaks out of the loop, so the method returns false.
                    if (res.Properties.Count == 0)
                        break;

                    foreach (System.Management.PropertyData p in res.Properties)
                    {
                        // Any nonzero ReturnValue makes the method return false. A result without
                        // a ReturnValue property still counts as success.
                        if (p.Name == "ReturnValue" && p.Value is uint && (uint)p.Value != 0)
                            return false;
                    }
                    
                    return true;
                }
                catch (Exception)
                {
                    // Any exception from the WMI calls yields false.
                    return false;
                }
            }

            return false;
        }
    }
}
