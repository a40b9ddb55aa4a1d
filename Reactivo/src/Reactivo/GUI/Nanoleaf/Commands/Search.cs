/*
 * Finds Nanoleaf devices on a local /24 network and pairs them into the editor's device list.
 * Execute runs the steps in order. ChooseNetwork sets searchIP from the chosen adapter.
 * PingDevices runs inside a progress dialog, pings the 254 host addresses that share the first
 * three bytes of searchIP, and records in foundNFIPs those whose MAC has the expected prefix;
 * addresses already known are then dropped. PairDevices has the user put each remaining device
 * into pairing mode, connects to it and collects fully read devices in newDevices. Execute appends
 * those to the context data, pushes the list to the core workspace and raises DataChanged.
 */
using Reactivo.Data.Devices.Nanoleaf;
using Reactivo.Data.Devices.Nanoleaf.Communication;
using Reactivo.Data.Devices.Nanoleaf.Communication.Layout;
using Reactivo.GUI.Nanoleaf;
using ValneVio.Ethernet;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;

namespace Reactivo.GUI.Nanoleaf.Commands
{
	/// <summary>
	/// Search Nanoleaf Devices Command
	/// </summary>
	class Search : INFCommand
	{
		NFContext context;

        /// <summary>
        /// Only the first three bytes are used, and PingDevices supplies the last byte as 1 to 254.
        /// Execute stops before pinging unless ChooseNetwork has replaced the loopback default.
        /// </summary>
        IPAddress searchIP = IPAddress.Loopback; //whole subnet from this IP will be searched - 192.168.1.*
        /// <summary>
        /// PingDevices fills this list, Execute prunes it, and PairDevices walks it.
        /// </summary>
        List<String> foundNFIPs = new List<string>(); //all IPs found with Nanoleaf MAC
        /// <summary>
        /// Holds devices fully initialised by PairDevices; Execute adds them to the context data
        /// only after the pairing dialog has closed.
        /// </summary>
        List<NanoleafDevice> newDevices = new List<NanoleafDevice>();

        public Search()
		{
		}			

		public void Execute(NFContext context)
		{
			EZLogger.LogFunctionNameInfo();

			this.context = context;
			// A failed or cancelled adapter choice ends the command before any ping.
			if (!ChooseNetwork())
			{
				return;
			}
			
			// The outcome of the ping pass is read from this form's EndStatus and EndMessage
			// below.
			ProgressForm progressForm = new ProgressForm(PingDevices, "Ping Nanoleaf devices ", "Pinging all IP address in line ", null);
			progressForm.ShowDialog();
			if (!progressForm.EndStatus)
			{
				MessageBoxUtils.ShowErrorInfo(progressForm.EndMessage, "Nanoleaf Devices");
				return;
			}

			// Addresses already in the device list are removed, so only new devices go on to
			// pairing; each known device removes at most one occurrence.
			foreach (NanoleafDevice nd in context.Data.Devices)
			{
				if (foundNFIPs.Contains(nd.IP))
					foundNFIPs.Remove(nd.IP);
			}



			if (foundNFIPs.Count == 0)
			{
				MessageBoxUtils.ShowOKInfo("No new Nanoleaf device found", "Nanoleaf Devices");
				return;
			}

			// The end status of this dialog is not checked, so whatever devices reached newDevices
			// are added.
			ProgressForm newProgressForm = new ProgressForm(PairDevices, "Pairing Nanoleaf devices ", "Touch Power button", null);
			newProgressForm.ShowDialog();

			foreach (NanoleafDevice nd in newDevices)
			{
				context.Data.Devices.Add(nd);
			}
			//Update global devices in Core
			context.RunCommand(new UpdateDevicesInCore());
			// Raised last, once the new devices are in both the local list and the core workspace.
			context.CallDataChanged();

		}

		/// <summary>
		/// Choose network adapter
		/// </summary>
		bool ChooseNetwork()
		{
			List<NetworkAdapter> networks = NetworkAdapters.GetAvailableNetworks();

			// A null or empty adapter list is reported and aborts the search.
			if (networks == null || networks.Count == 0)
			{
				MessageBoxUtils.ShowErrorInfo("No available network adapter is found", "Nanoleaf Devices");
				return false;
			}
			//choose adapter from list
			List<string> networkNames = new List<string>();
			networks.ForEach(net =>
			{
				networkNames.Add(net.AdapterName + " (" + net.Description + ") ");
			});

			ChooseString chooseFrom = new ChooseString("Network adapter choice", "Choose network adapter to find Nanoleaf devices from.", networkNames, 0);
			chooseFrom.Width = 500;
			// Dismissing the dialog and getting an out-of-range selection index both end the
			// search.
			if (chooseFrom.ShowDialog() != DialogResult.OK || !Arrays.IsInArrayRange(chooseFrom.Selected, networks))
			{
				return false;
			}

			NetworkAdapter network = networks[chooseFrom.Selected];
			// Only an adapter with a single address is accepted; when it has several, the user is
			// asked to disable the extras.
			if (network.AllIPAddrs.Count > 1)
			{
				MessageBoxUtils.ShowErrorInfo("To avoid many false connection trials please disable one of the multiple IP addresses in Control panel->Network settings->Network adapter  ", "Nanoleaf Devices");
				return false;
			}

			searchIP = network.AllIPAddrs[0];
			return true;
		}

		/// <summary>
		/// For each found address, calls TryToConnectToNew until it succeeds or the user stops. Yes
		/// retries. No skips the address with a notice. Cancel skips it silently. In every case the
		/// loop moves on to the next address.
		/// </summary>
		void PairDevices(IProgressReceiver receiver)
		{
			EZLogger.LogFunctionNameInfo();
			//try to connect to all found IPs
			foreach (string ip in foundNFIPs)
			{
				NanoleafHandler nfh = new NanoleafHandler();
				nfh.IP = ip;
				bool isConnected = false;
				do
				{
					isConnected = nfh.TryToConnectToNew();
					if (!isConnected)
					{
						DialogResult dr = MessageBoxUtils.ShowYesNoCancelQuesion("Nanoleaf device @ " + ip + "\r\n Power down for 5-7s/ long press Pairing button until blinking and try Reconnect AND Retry", "Nanoleaf is not responding");
						if (dr != DialogResult.Yes)
						{
							if (dr == DialogResult.Cancel)
							{
								isConnected = false;
								break;
							}
							else if (dr == DialogResult.No)
							{
								MessageBoxUtils.ShowOKInfo("Nanoleaf device @ " + ip + "is ignored for connection.", "Nanoleaf is not responding");
								break;
							}
						}
					}
				} while (!isConnected);

				if (isConnected)
				{
					EZLogger.Info("New connection created to " + ip);
					// The device is added only when both the info and the layout could be read.
					NanoleafDevice nd = TryToInitDevice(ip, nfh.Token);
					if (nd == null)
					{
						MessageBoxUtils.ShowErrorInfo("Layout not read. Try repeating process again.", "Nanoleaf is not responding");
					}
					else
					{
						newDevices.Add(nd);
					}
				}
			}
		}

		/// <summary>
		/// Tries to connect to found ip address
		/// </summary>
		NanoleafDevice TryToInitDevice(string ip, string token)
		{
			// A fresh handler reuses the token issued during pairing to read the device info and
			// the layout.
			NanoleafHandler nfh = new NanoleafHandler { IP = ip, Token = token };

			//get info object
			if (!nfh.GetInfo(out object info))
			{
				return null;
			}

			NanoleafDevice nd = new NanoleafDevice { IP = ip, Token = token };
			try
			{
				// The info object is indexed dynamically by key; any exception from the lookup or
				// the cast is logged and the device is discarded.
				nd.Serial = (string)((dynamic)info)["serialNo"];
				nd.Name = (string)((dynamic)info)["name"];
			}
			catch (Exception e)
			{
				EZLogger.Error(e.ToString());
				return null;
			}

			//get layout object
			LayoutNF tempLayout = nfh.GetLayout();
			if (tempLayout == null)
			{
				return null;
			}

			nd.Layout = tempLayout;
			// Runs only after Layout has been assigned.
			nd.ResetCaptureArea();

			return nd;
		}

		/// <summary>
		/// Pings all IPs to find correct device @ IPs.
		/// </summary>
		public void PingDevices(IProgressReceiver receiver)
        {
            receiver.SetProgress(0);
            List<string> addresses = new List<string>(); //whole 192.168.1.* subnet
            byte[] bytes = searchIP.GetAddressBytes();
            string ipBase = bytes[0].ToString() + "." + bytes[1].ToString() + "." + bytes[2].ToString() + ".";
            //search subnet 
            for (int i = 1; i <= 254; i++)
            {
                addresses.Add(ipBase + i.ToString());
            }

            // One slot per address lets the parallel workers write without sharing an index; the
            // slots are read only after Parallel.For returns.
            bool[] pingSucc = new bool[addresses.Count];
            int numberOfUpdatedIPs = 0; //progress needed
            try
            {
                //searching subnet 254 IPs through
                System.Threading.Tasks.Parallel.For(0, addresses.Count, (int i) =>
                {
                    Ping pingSender = new Ping();
                    PingReply reply = pingSender.Send(addresses[i], 1000);
                    pingSucc[i] = reply.Status == IPStatus.Success;
                    // Interlocked keeps the shared counter exact across threads; for example,
                    // after 127 of 254 replies the progress is 50.
                    Interlocked.Increment(ref numberOfUpdatedIPs);
                    receiver.SetProgress((int)(100f * numberOfUpdatedIPs / addresses.Count));
                });

            }
            catch (AggregateException e)
            {
                EZLogger.Info(e.ToString());
                receiver.EndStatus = false;
                receiver.EndMessage = "Problem in pinging IP  address";
                return;
            }

            for (int j = 0; j < addresses.Count; j++)
            {
                if (pingSucc[j])
                {
                    // MAC lookup is sequential and is done only for addresses that answered the
                    // ping.
                    string mac = IPMacMapper.FindMacFromIPAddress(addresses[j]);
                    // Only addresses whose lower-cased MAC starts with the fixed prefix are kept
                    // as Nanoleaf candidates.
                    if (!String.IsNullOrEmpty(mac) && mac.ToLower().StartsWith("44-55"))
                    {
                        Trace.WriteLine("Found " + addresses[j]);
                        foundNFIPs.Add(addresses[j]);
                    }
                }
            }
            receiver.EndStatus = true;
        }
	}
}
