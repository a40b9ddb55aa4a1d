using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace ValneVio.DMX
{
    internal class FtdiDmxDevice : DMXDevice
    {
        private String serialNbr;
        private unsafe byte* pHandle = (byte*)0;

        /// <summary>
        /// public unsafe FtdiDmxDevice - Default constructor
        /// </summary>
        public unsafe FtdiDmxDevice()
        {
        }

        // Private
        private unsafe FtdiDmxDevice(byte* p, String s)
        {
            pHandle = p;
            serialNbr = s;
        }

        /// <summary>
        /// Get all connected dmx devices, as an array of dmx devices.
        /// </summary>
        /// <param name="devices">returned list of devices connected.</param>
        /// <returns>true in case of success.</returns>
        public unsafe override bool GetConnectedDevices(out List<DMXDevice> devices)
        {
            // The list is created before enumeration, so callers get an empty list rather than
            // null when nothing is attached.
            devices = new List<DMXDevice>();

            int numDevices = FtdiInterop.GetNumOfDevices();

            // Seeds the serial passed by reference to OpenDevice; each device is built from its
            // value after the call.
            String connSrlNbr = SoltetixConstSettings.DMXOutputSerialNumber;
            byte* handle = (byte*)0;

            for (int iDevice = 0; iDevice < numDevices; iDevice++)
            {
                // Devices that fail to open are skipped, so list positions need not match device
                // indexes.
                if (FtdiInterop.OpenDevice(iDevice, ref handle, ref connSrlNbr))
                {
                    FtdiDmxDevice newDMX = new FtdiDmxDevice(handle, connSrlNbr);
                    devices.Add(newDMX);
                }
            }

            // Always true, even when no device is found.
            return true;
        }

        /// <summary>
        /// Get the values of all 512 DMX channels.
        /// </summary>
        /// <param name="dmxChannels">512 values of the DMX transmission.</param>
        public override bool GetDMX(byte[] dmxChannels)
        {
            // Reading channel values back is not supported, so this always returns false.
            return false;
        }

        /// <summary>
        /// Open the device
        /// </summary>
        public override bool Open()
        {
            return true;
        }

        /// <summary>
        /// Send data
        /// </summary>
        /// <param name="dmxChannels"></param>
        public unsafe override bool SendDMX(byte[] dmxChannels)
        {
            // Two leading bytes plus 512 channels gives 514 bytes.
            byte[] data = new byte[514];
            // First byte of a DMX transmission has to be a 0.
            data[0] = 0;
            // Second byte is the start code. In our case, always 3.
            data[1] = 3;

            // Fewer than 512 values leaves the remaining channels at 0. More than 512 values
            // throws IndexOutOfRangeException, and a null array throws NullReferenceException.
            for (int i = 0; i < dmxChannels.Length; i++)
                data[i + 2] = dmxChannels[i];

            byte* ptr = pHandle;
            // The array is pinned so that the garbage collector cannot move it while the native
            // write reads from it.
            fixed(byte* ptr0 = data)
            {
                return FtdiInterop.WriteData(ptr, ptr0, 514);
            }
        }


        /// <summary>
        /// Close the device
        /// </summary>
        public unsafe override void Close()
        {
            FtdiInterop.Close(pHandle);
            // The handle is reset to null after closing, so later writes use a null handle rather
            // than the closed one.
            pHandle = (byte*)0;
        }

        /// <summary>
        /// Identifier of the DMX device
        /// </summary>
        public override string Identifier
        {
            get
            {
                return serialNbr;
            }
        }
    }
}
