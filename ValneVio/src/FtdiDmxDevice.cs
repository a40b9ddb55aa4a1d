using System;
using System.Collections.Generic;
using ValneVio.DMX;

/// <summary>
/// Allows communication with a DMX controller attached through FTDI USB.
/// </summary>
internal sealed class FtdiDmxDevice : DMXDevice
{
    /// <summary>
    /// Device name given by GetDevice during enumeration; null for instances made with the public
    /// constructor.
    /// </summary>
    private String str;
    
    /// <summary>
    /// Zero means no handle; Close sets it back to this.
    /// </summary>
    unsafe byte* _ftHandle = (byte*)0;

    public FtdiDmxDevice() { }

    private unsafe FtdiDmxDevice(byte* ftHandle, String str) 
    { _ftHandle = ftHandle; this.str = str; }

    /// <summary>
    /// Gets a list of all the devices of this type currently detected
    /// on the system
    /// </summary>
    /// <param name="devices">When this method returns, contains the DMX 
    /// devices of this type currently detected, or an empty collection if
    /// no such devices could be found.  This parameter is passed uninitialized.</param>
    /// <returns>Always true</returns>
    public override unsafe bool GetConnectedDevices(out List<DMXDevice> devices)
    {
        devices = new List<DMXDevice>();

        // Each index below this count is probed; devices that GetDevice rejects are skipped, so
        // the list may be shorter.
        int num = FtdiNative.GetDeviceCount();
        // The same str and ftHandle variables are reused across iterations, so each device gets
        // the values from its own GetDevice call.
        String str = String.Empty;
        byte* ftHandle = (byte*) 0;

        for (int i = 0; i < num; i++)
        {
            if (FtdiNative.GetDevice(i, ref ftHandle, ref str))
            {
                FtdiDmxDevice dev = new FtdiDmxDevice(ftHandle, str);
                devices.Add(dev);
            }
        }
        return true;
    }

    /// <summary>
    /// Reading DMX data is not supported by this device.
    /// </summary>
    /// <returns>Always false</returns>
    public override bool GetDMX(byte[] data)
    {
        return false;
    }

    /// <summary>
    /// Always returns True.
    /// </summary>
    public override bool Open()
    {
        return true;
    }

	public override unsafe bool SendDMX(byte[] data)
	{
        // Two header bytes plus up to 512 channel bytes; unused channels stay zero.
        byte[] val = new byte[514];
        val[0] = 0;
        val[1] = 3;
        // data longer than 512 bytes overruns val and throws IndexOutOfRangeException.
        for (int i = 0; i < data.Length; i++) { val[i + 2] = data[i]; }
        // The array is pinned so the pointer stays valid while the driver reads it.
        fixed (byte* bp = val)
        {
            // All 514 bytes are always sent, whatever the length of data.
            return FtdiNative.WriteData(_ftHandle, bp, 514);
        }
	}

    public override unsafe void Close()
    {
        FtdiNative.CloseHandle(_ftHandle);
        
        // Cleared after closing so later calls see the "no handle" value.
        _ftHandle = (byte*) 0;
    }

    public override String Identifier
    {
        get { return str; }
    }
}
