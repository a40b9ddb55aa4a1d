/*
 * Wraps the native FTD2XX driver so DMX code can count devices, close a handle and write a frame
 * using plain ints and bools. The private externs take raw pointers, and each public static helper
 * turns the driver's integer status into a simple result. Zero is treated as success, and any
 * other status is treated as failure. Handles are passed around as byte pointers, and every helper
 * here takes the handle as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace ValneVio.DMX
{
    #region Interop
    #region FTD2XX.DLL
    internal partial class FtdiInterop
    {
        // Enum of the return codes
        internal enum FT_STATUS
        {
            /// <summary>
            /// Zero is the only success code, and the helpers below compare raw int results against
            /// 0 rather than against this enum.
            /// </summary>
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_INSUFFICIENT_RESOURCES = 5,
            FT_INVALID_PARAMETER = 6,
            FT_INVALID_BAUD_RATE = 7,
            FT_DEVICE_NOT_OPENED_FOR_ERASE = 8,
            FT_DEVICE_NOT_OPENED_FOR_WRITE = 9,
            FT_FAILED_TO_WRITE_DEVICE = 10,
            FT_EEPROM_READ_FAILED = 11,
            FT_EEPROM_WRITE_FAILED = 12,
            FT_EEPROM_ERASE_FAILED = 13,
            FT_EEPROM_NOT_PRESENT = 14,
            FT_EEPROM_NOT_PROGRAMMED = 15,
            FT_INVALID_ARGS = 16,
            FT_NOT_SUPPORTED = 17,
            FT_OTHER_ERROR = 18
        };

        // FTD2XX function wrappers (including some other helper functions)
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_ListDevices(byte* p0, byte* p1,
            uint p2);
        /// <summary>
        /// The driver builds its device list and writes the number of entries through the pointer.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_CreateDeviceInfoList(uint* p0);
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_GetDeviceInfoDetail(uint p0, uint* p1, uint* p2,
            uint* p3, uint* p4, byte* p5,
            byte* p6, byte** p7);
        /// <summary>
        /// The driver writes the new handle through the double pointer, so the caller must pass the
        /// address of a byte pointer.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_Open(
            Int32 iDevIndex,
            byte** pHandle);
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_Close(
            byte* pHandle);
        /// <summary>
        /// The last argument receives the number of bytes the driver actually accepted, which can
        /// be fewer than dataSize.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_Write(
            byte* pHandle,
            byte* pData,
            uint dataSize,
            uint* pBytesSend);
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_Read(
            byte* pHandle,
            byte* p1,
            uint p2,
            uint* p3);
        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern unsafe int FT_SetTimeouts(
            byte* pHandle,
            uint pReadTimeouts,
            uint pWriteTimeouts);

        private unsafe byte* pHandle = null;

        private const UInt32 FT_LIST_NUMBER_ONLY = 0x80000000;

        // List of some wrapper functions.

        /// <summary>
        /// GetNumOfDevices - Gets the number of available DMX devices
        /// </summary>
        /// <returns>The number of available devices</returns>
        public static unsafe int GetNumOfDevices()
        {
            uint numDev = 0;
            int result = FT_CreateDeviceInfoList(&numDev);
            // Any nonzero status is reported as zero devices, so a driver error looks the same as
            // having nothing connected, and a caller's device loop runs zero times.
            if (result != 0)
            {
                return 0;
            }
            return (int)numDev;
        }

        /// <summary>
        /// Close - Close DMX Devices
        /// </summary>
        /// <param name="pHandle">Handle opened with OpenDevice</param>
        public static unsafe void Close(byte* pHandle)
        {
            // The status returned by FT_Close is discarded, so a failed close goes unreported.
            FT_Close(pHandle);
        }

        /// <summary>
        /// WriteData - Write DMX data to device
        /// </summary>
        /// <param name="pHandle">Device to write to</param>
        /// <param name="data">Data to send</param>
        /// <param name="dataSize">Size of the data</param>
        /// <returns>true if success, false otherwise</returns>
        public static unsafe bool WriteData(byte* pHandle, byte* data, uint dataSize)
        {
            uint bytesSend;
            if (FT_Write(pHandle, data, dataSize, &bytesSend) != 0)
                return false;
            // A short write also counts as failure; for example, if only 500 of a 514-byte frame
            // are accepted, the method returns false and does not retry.
            if (bytesSend != dataSize)
                return false;
            return true;
        }
    }
    #endregion
    #endregion
}
