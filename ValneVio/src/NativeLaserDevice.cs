/*
 * Wraps a native device handle obtained through FtdiNative2 as a LaserDevice. An instance built
 * with the public constructor has no handle and serves to enumerate attached devices, each result
 * holding its own handle. Close releases that handle, and SendBlankOut writes a fixed 8-byte
 * packet, counting failed writes rather than reporting them.
 */
using ValneVio.Laser.OutputDevices;
using System;
using System.Collections.Generic;
using System.Runtime;

internal sealed class NativeLaserDevice : LaserDevice
{
    private unsafe byte* deviceHandle = null;
    private string identifier;
    private byte[] buffer = new byte[28008];
    private bool isStreaming;
    private int errorCount;
    public unsafe NativeLaserDevice()
    {
    }

    private unsafe NativeLaserDevice(byte* handle, string deviceIdentifier)
    {
        this.deviceHandle = handle;
        this.identifier = deviceIdentifier;
    }

    /// <summary>
    /// Returns an empty list if the device count cannot be read. Each index for which
    /// FtdiNative2.cvt returns true yields one device holding the handle and text it filled in.
    /// </summary>
    public override unsafe void GetConnectedDevices(out List<LaserDevice> devices)
    {
        devices = new List<LaserDevice>();
        byte* handle = null;
        int count = 0;
        try
        {
            count = FtdiNative2.GetDeviceCount();
        }
        catch (Exception)
        {
            return;
        }

        string text = string.Empty;
        for (int i = 0; i < count; i++)
        {
            if (FtdiNative2.cvt(i, ref handle, ref text))
            {
                NativeLaserDevice item = new NativeLaserDevice(handle, text);
                devices.Add(item);
            }
        }
    }

    public override string Identifier
    {
        get
        {
            return this.identifier;
        }
    }

    public override unsafe void Close()
    {
        // Clearing the handle makes a second Close, and any later SendBlankOut, skip the native
        // calls.
        if (this.deviceHandle != null)
        {
            FtdiNative2.CloseDevice(this.deviceHandle);
            this.deviceHandle = null;
        }
    }

    /// <summary>
    /// Fills the first 8 bytes of the shared buffer and writes them; with no open handle nothing is
    /// sent. The method always returns true, and a failed write only raises the count read by
    /// GetNumberOfErrors.
    /// </summary>
    public override unsafe bool SendBlankOut()
    {
        this.buffer[0] = 0;
        this.buffer[1] = 3;
        this.buffer[2] = 0;
        this.buffer[3] = 128;
        this.buffer[4] = 0;
        this.buffer[5] = 128;
        this.buffer[6] = 0;
        this.buffer[7] = 0;
        fixed (byte* ptr = this.buffer)
        {
            if (this.deviceHandle != null && !FtdiNative2.WriteAll(this.deviceHandle, ptr, 8U))
            {
                this.errorCount++;
            }
        }

        return true;
    }

    public override int GetNumberOfErrors()
    {
        return this.errorCount;
    }
}
