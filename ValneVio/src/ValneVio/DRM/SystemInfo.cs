/*
 * Builds a 25-character machine identifier from WMI properties, caching each property value by
 * class and property name. Clean removes every character except ASCII letters and digits.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Linq;

namespace ValneVio.DRM
{
    public static class SystemInfo
    {
        static bool isID_Motherboard = true, isMAC = true, isVolume = false,
                    isBIOS = false, isCPU = false, isID_GPU = false,
                    isHDD = false, isWindows = false;

        private static Dictionary<string, string> worker = new Dictionary<string, string>();

        /// <summary>
        /// Resets the flags so only the baseboard serial and the MAC address are appended. If the
        /// cleaned text is shorter than 25 characters, it recurses and appends the same cached
        /// values again. For example, "App" + "ABC-123" + "00:11:22:33:44:55" cleans to 21
        /// characters, the second pass grows it to 39, and the first 25 are returned upper-cased.
        /// </summary>
        public static string GetSystemInfo(string SoftwareName)
        {
            isID_Motherboard = true;
            isMAC = true;
            isVolume = false;
            isWindows = false;
            isBIOS = false;
            isCPU = false;

            isID_GPU = false;
            isHDD = false;

            if (isID_Motherboard)
                SoftwareName += GetInfoFromWMI("Win32_BaseBoard", "SerialNumber");
            if (isMAC)
                SoftwareName += GetInfoFromWMI("Win32_NetworkAdapterConfiguration", "MACAddress");
            if (isVolume)
                SoftwareName += GetInfoFromWMI("Win32_NetworkAdapterConfiguration", "VolumeSerialNumber");
            if (isBIOS)
                SoftwareName += GetInfoFromWMI("Win32_BIOS", "SerialNumber");
            if (isWindows)
                SoftwareName += GetInfoFromWMI("Win32_ComputerSystemProduct", "UUID");
            if (isCPU)
                SoftwareName += GetInfoFromWMI("Win32_Processor", "ProcessorId");

            if (isID_GPU)
                SoftwareName += GetInfoFromWMI("Win32_DiskDrive", "SerialNumber");
            if (isHDD)
                SoftwareName += GetInfoFromWMI("Win32_PhysicalMedia", "SerialNumber");

            SoftwareName = Clean(SoftwareName);
            if (SoftwareName.Length < 25)
                return GetSystemInfo(SoftwareName);

            return SoftwareName.Substring(0, 25).ToUpper();
        }

        public static string GetRawSystemInfo()
        {
            return string.Empty +
                    GetInfoFromWMI("Win32_BaseBoard", "SerialNumber") + "\r\n" +
                    GetInfoFromWMI("Win32_NetworkAdapterConfiguration", "MACAddress") + "\r\n" +
                    GetInfoFromWMI("Win32_BIOS", "SerialNumber") + "\r\n" +
                    GetInfoFromWMI("Win32_Processor", "ProcessorId") + "\r\n" +
                    GetInfoFromWMI("Win32_DiskDrive", "SerialNumber");
        }

        private static string Clean(string input)
        {
            // Walks backwards so removing a character does not shift the characters not yet
            // checked.
            for (int i = input.Length - 1; i >= 0; --i)
            {
                char letter = char.ToUpper(input[i]);
                if ('A' <= letter && letter <= 'Z' ||
                    '0' <= letter && letter <= '9')
                {
                    continue;
                }
                input = input.Remove(i, 1);
            }

            return input;
        }

        /// <summary>
        /// Returns the first object whose property converts to text; a null property throws inside
        /// the try and the next object is tried. Only found values are cached, so an empty result
        /// queries WMI again on the next call.
        /// </summary>
        private static string GetInfoFromWMI(string type, string value)
        {
            string check = type + "~" + value;
            if (worker.Keys.Contains(check))
                return worker[check];
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + type);
            foreach (ManagementObject share in searcher.Get())
            {
                {
                    try
                    {
                        string add = share[value].ToString();
                        worker.Add(check, add);
                        return add;
                    }
                    catch
                    { }
                }
            }
            return string.Empty;
        }
    }
}
