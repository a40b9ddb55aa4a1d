/*
 * Declares P/Invoke entry points into the FTDI D2XX driver library and wraps some of them in
 * static helpers. The helpers turn native status codes into plain results and treat any nonzero
 * status as failure. Device handles are raw byte pointers that the caller owns and passes in.
 * GetDeviceCount returns 0 when the list cannot be built. WriteAll succeeds only when the call
 * returns status 0 and every requested byte was written.
 */
using System;
using System.Runtime.InteropServices;

using ValneVio.Laser.Output;
using ValneVio.Communications;
using ValneVio.Laser;

/// <summary>
/// This class wraps the native functions of the FTDI driver.
/// </summary>
sealed class FtdiNative2
{
    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe System.UInt32 FT_ListDevices(byte *pvArg1, byte * pvArg2, System.UInt32 dwFlags);

    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe System.UInt32 FT_CreateDeviceInfoList(System.UInt32 *lpdwNumDevs);

    /// <summary>
    /// The serial number and description are copied into buffers the caller supplies, and the
    /// device handle is returned through the byte** argument.
    /// </summary>
    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe System.UInt32 FT_GetDeviceInfoDetail(System.UInt32 dwIndex, System.UInt32* lpdwFlags, System.UInt32* lpdwType,
                                                                System.UInt32* lpdwID, System.UInt32* lpdwLocID, byte * pcSerialNumber,
                                                                byte * pcDescription, byte ** ftHandle);

    /// <summary>
    /// On success the opened handle is written through the pointer argument.
    /// </summary>
    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe UInt32 FT_Open(int nDeviceID, byte **handle);

    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe UInt32 FT_Close(byte *handle);

    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe UInt32 FT_Write(byte* ftHandle, byte* lpBuffer, UInt32 dwBytesToWrite, UInt32 * lpdwBytesWritten);


    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe UInt32 FT_Read(byte* ftHandle, byte* lpBuffer, UInt32 dwBytesToRead, UInt32* lpdwBytesReturned);

    [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
    private static extern unsafe UInt32 FT_SetTimeouts(byte* ftHandle, UInt32 dwReadTimeout, UInt32 dwWriteTimeout);

    #region Class attributes
    unsafe byte *handles = (byte*)null;   // handles of the FTDI interfaces
    #endregion

    #region static methods
   
    /// <summary>
    /// A failed FT_CreateDeviceInfoList is reported as 0 devices, so an enumeration loop over the
    /// count runs no times.
    /// </summary>
    public unsafe static int GetDeviceCount()
    {
        UInt32 numDevs = 0;
        UInt32 status;

        status = FT_CreateDeviceInfoList(&numDevs);
        if (status != 0)
            return 0;

        return (int)numDevs;
        
      }


    public static unsafe void CloseDevice(byte* devHandle)
    {
       	UInt32 status;

        // The status of FT_Close is not passed back, so a failed close is not visible to the
        // caller.
        status = FT_Close(devHandle);
    }

    public static unsafe bool WriteAll(byte* nodehandle,byte* outputMemoryHandle, UInt32 bytes_to_Write)          
    {
        UInt32 BytesWritten;
        UInt32 status;
        
        status = FT_Write(nodehandle,  outputMemoryHandle, bytes_to_Write, &BytesWritten);
        if (status != 0)
            return false;
        // A partial write counts as failure; for example, if 8 bytes were requested and only 6
        // were written, the result is false even though the status is 0.
        if (BytesWritten != bytes_to_Write) // Control that we have done the write      
            return false;
        return true;
        

    }


    

    #endregion
}
