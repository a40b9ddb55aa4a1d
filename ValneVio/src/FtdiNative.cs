/*
 * Declares FTD2XX driver entry points with raw pointer signatures and wraps some of them in static
 * helpers that count attached devices, write a buffer and close a handle. The imports return int
 * status codes, and the helpers treat zero as success and turn the result into a count or a bool.
 */
using Microsoft.Win32;
using System.Management;
using System.Runtime.InteropServices;

/// <summary>
/// DllImports for detecting and writing to devices connected through FTDI USB
/// </summary>
internal sealed partial class FtdiNative
{
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_ListDevices(byte* pvArg1, byte* pvArg2, uint dwFlags);
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_CreateDeviceInfoList(uint* lpdwNumDevs);
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_GetDeviceInfoDetail(uint dwIndex, uint* lpdwFlags, uint* lpdwType, uint* lpdwID, uint* lpdwLocID, byte* pcSerialNumber, byte* pcDescription, byte** ftHandle);
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_Open(int i, byte** handle);
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_Close(byte* dev);
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_Write(byte* handle, byte* data, uint length, uint* sent);
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_Read(byte* handle, byte* data, uint length, uint* written);
    [DllImport("FTD2XX.dll")]
    private unsafe static extern int FT_SetTimeouts(byte* handle, uint readTO, uint writeTO);

    private unsafe byte* deviceHandle = null;

    public unsafe FtdiNative()
    {
    }

    public static unsafe int GetDeviceCount()
    {
        uint count = 0;
        // FT_CreateDeviceInfoList fills count. Any nonzero status is reported as zero devices, so
        // callers cannot tell a driver failure from an empty bus.
        if (FT_CreateDeviceInfoList(&count) != 0)
        {
            return 0;
        }
        return (int)count;
    }

    public static unsafe void CloseHandle(byte* handle)
    {
        FT_Close(handle);
    }

    /// <summary>
    /// Returns true only when FT_Write succeeds and the reported byte count equals length. A short
    /// write is reported as false, the same as a failed call.
    /// </summary>
    public static unsafe bool WriteData(byte* handle, byte* data, uint length)
    {
        uint sent = 0;
        if (FT_Write(handle, data, length, &sent) != 0)
        {
            return false;
        }
        if (sent != length)
        {
            return false;
        }
        return true;
    }
}
