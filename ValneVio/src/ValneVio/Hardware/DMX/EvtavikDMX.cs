using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ValneVio.SystemUtils;

namespace ValneVio.Hardware.DMX {
	class EvtavikDMX : IDMXDevice {

		// Member variables
		uint serialNumber;                  // The SN of the device, the EvtavikDMX is initiated with
		byte[] serialNumberIdentifier;      // A globaly unique identifier of the device
		long lastOpenTime = 0;              // A timer to limit the speed of reopening
		long writeStartTime;                // The time the pending write was started
		uint pendingWriteLength;            // The length of the pending write, 0 if none is pending
		NativeOverlapped overlapped;        // The overlapped structure of the pending operation
		bool frameRequested;                // A frame read request was sent and the answer is still to be read
		IntPtr handle = IntPtr.Zero;        // The FTDI handle
		byte[] readBuffer = new byte[514];  // The buffer for incoming frames

		public EvtavikDMX() {
		}

		public EvtavikDMX(uint serialNumber, byte[] serialNumberIndentifier) {
			this.serialNumber = serialNumber;
			this.serialNumberIdentifier = serialNumberIndentifier;
		}

		public void GetConnectedDevices(out List<IDMXDevice> devices) {
			devices = new List<IDMXDevice>();
			uint deviceCount = FTDIDll.UpdateListAndGetNumberOfDevices();
			for (int i = 0; i < deviceCount; i++) {
				FTDIDll.FTDIInfo info;
				if (FTDIDll.GetFTDIDeviceInfo((uint)i, out info)) {
					// Only devices with this combined vendor and product id are probed.
					if (info.id == 0x0403B2BA) {
						IntPtr handle = FTDIDll.TryToOpenDevice(i);
						try {
							if (handle == IntPtr.Zero) {
								throw new Exception(Strings.InitDMXOpenFailed);
							}
							// Set read and write timeouts to 1 second
							if (!FTDIDll.SetTimeouts(handle, 1000, 1000)) {
								throw new Exception(Strings.InitDMXSetTimeoutsFailed);
							}
							// Check if the device is a evtavik DMX output
							byte[] writeData = { 0x00, 0x06 };
							if (!FTDIDll.Write(handle, writeData)) {
								throw new Exception(Strings.InitDMXWriteReadIDFailed);
							}
							byte[] readDataBuffer = new byte[14];
							uint numBytesRead = FTDIDll.Read(handle, readDataBuffer);
							if (numBytesRead != readDataBuffer.Length) {
								throw new Exception(Strings.InitDMXWriteReadIDFailed);
							}
							uint sn = 0;
							if (!CheckIDResponse(readDataBuffer, out sn)) {
								throw new Exception(Strings.InitDMXInvalidResponse);
							}
							// Close the device
							FTDIDll.Close(ref handle);
							// Create an instance and add it to the device list							
							EvtavikDMX dmxDevice = new EvtavikDMX(sn, info.serialNum);
							devices.Add(dmxDevice);
						} catch (Exception e) {
							Trace.WriteLine(e.ToString());
						}
						// In the case of a plugged out, or other exception, be sure to close the device
						if (handle != IntPtr.Zero) {
							FTDIDll.Close(ref handle);
						}
					}
				}
			}


		}

		bool CheckIDResponse(byte[] response, out uint sn) {
			sn = 0;
			// The identity reply is 14 bytes: 2 echoed command bytes, a 9-byte device name and a
			// 3-digit serial number.
			if (response.Length < 14) {
				return false;
			}
			// Check for response
			if (response[0] != 0x00 || response[1] != 0x06) {
				return false;
			}
			// Check for device name
			string deviceName = System.Text.Encoding.UTF8.GetString(response, 2, 9);
			if (deviceName != Strings.InitDMXDeviceName) {
				return false;
			}
			// Read serial number
			string serialString = System.Text.Encoding.UTF8.GetString(response, 11, 3);
			// Three ASCII digits give a serial number from 0 to 999.
			return uint.TryParse(serialString, out sn);
		}

		#region IDMXDevice

		public string Type {
			get {
				return Strings.InitDMXADMXNodeDescription;
			}
		}

		public string UniqueName {
			get {
				return serialNumber.ToString();
			}
		}

		public bool SendFrame(byte[] dmx) {
			if (!CheckForReconnect()) return false;

			// While an earlier write is still pending the new frame is dropped, but true is
			// returned so callers treat the device as working.
			if (IsReceivingACKs()) {
				return true;
			}

			// Frame is a 2-byte command header followed by 512 channel bytes, so dmx must hold at
			// least 512 bytes or CopyTo throws.
			byte[] frame = new byte[514];
			frame[0] = 0x00;
			frame[1] = 0x03;
			dmx.CopyTo(frame, 2);

			bool pending;
			if (!FTDIDll.OverlappedWrite(handle, frame, out pending, out overlapped)) {
				FTDIDll.OverlappedClose(ref this.handle);
				return false;
			}
			if (pending) {
				writeStartTime = MiscSystemUtils.CurrentTimeMs;
				pendingWriteLength = (uint)frame.Length;
				return true;
			}
			return true;
		}

		public void Close() {
			// Wait until the pending write is finished or timed out
			while (IsReceivingACKs()) {
			}
			FTDIDll.OverlappedClose(ref this.handle);
		}

		public bool GetFrame(byte[] dmx) {
			if (!CheckForReconnect()) return false;

			if (IsReceivingACKs()) {
				// There is still a write pending. Return.
				return false;
			}

			bool pending;
			// Reading takes two calls: the first sends the request and returns false, the next
			// call reads the answer.
			if (!frameRequested) {
				byte[] writeData = { 0x00, 0x04 };

				if (!FTDIDll.OverlappedWrite(handle, writeData, out pending, out overlapped)) {
					Close();
					return false;
				}
				if (pending) {
					writeStartTime = MiscSystemUtils.CurrentTimeMs;
					pendingWriteLength = (uint)writeData.Length;
				}
				frameRequested = true;
				return false;
			}

			frameRequested = false;
			if (!FTDIDll.OverlappedRead(handle, readBuffer, out pending, out overlapped)) {
				Close();
				return false;
			}

			uint readLength = 514;
			// Waits for the read to finish, so GetFrame can block once the request has been
			// answered.
			if (pending && !FTDIDll.GetOverlappedResult(handle, readLength, overlapped, true)) {
				return false;
			}

			for (int i = 0; i < 512; i++) {
				dmx[i] = readBuffer[2 + i];
			}
			return true;


		}
		#endregion

		bool CheckForReconnect() {
			if (handle != IntPtr.Zero) {
				return true;
			}
			// Limit the speed of reopening to once a second
			long now = MiscSystemUtils.CurrentTimeMs;
			// Example: a reopen failing at 5000 ms is next tried no earlier than 6000 ms.
			if (now < lastOpenTime + 1000) {
				return false;
			}
			lastOpenTime = now;
			return FTDIDll.OverlappedOpen(serialNumberIdentifier, out handle);
		}

		bool IsReceivingACKs() {
			if (pendingWriteLength == 0) {
				return false;
			}
			// Nonblocking poll; pendingWriteLength is 0 whenever no write is outstanding, so the
			// overlapped structure is only checked while one is.
			if (FTDIDll.GetOverlappedResult(handle, pendingWriteLength, overlapped, false)) {
				pendingWriteLength = 0;
				return false;
			}
			// Close the device, if the write does not finish within a second
			long now = MiscSystemUtils.CurrentTimeMs;
			// A write still pending after 1000 ms closes the handle, so the next call goes through
			// CheckForReconnect and reopens the device.
			if (now > writeStartTime + 1000) {
				pendingWriteLength = 0;
				FTDIDll.OverlappedClose(ref this.handle);
			}
			return true;
		}



	}
}
