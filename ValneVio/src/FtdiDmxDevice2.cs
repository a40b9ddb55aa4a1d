using ValneVio.Hardware;
using ValneVio.Hardware.DMX;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// This class implements the DMX interface for the ENTTEC WIZ.
/// </summary>
sealed class FtdiDmxDevice2 : IDMXDevice
{
    /// <summary>
    /// Identifier parsed from the device's ID reply, also exposed as UniqueName.
    /// </summary>
    uint deviceNumber;
    /// <summary>
    /// Serial number from the FTDI device info, used to reopen the device in EnsureOpen.
    /// </summary>
    byte[] serialNumber;
    long lastOpenAttemptMs;
    long writeStartMs;
    /// <summary>
    /// Size of the write in flight; zero means no write is outstanding and writeStartMs is not
    /// meaningful.
    /// </summary>
    uint pendingBytes;
    NativeOverlapped overlapped;
    bool readRequested;
    /// <summary>
    /// Two header bytes plus 512 DMX channels.
    /// </summary>
    byte[] readBuffer = new byte[514];
    IntPtr handle = IntPtr.Zero;

    /// <summary>
    /// Parameterless constructor so that the object can be used to find the connected ENTTEC WIZ devices.
    /// </summary>
    public FtdiDmxDevice2()
    {
    }

    /// <summary>
    /// Constructor used internally to wrap a detected device by its number and serial number.
    /// </summary>
    public FtdiDmxDevice2(uint aNumber, byte[] aSerialNumber)
    {
        deviceNumber = aNumber;
        serialNumber = aSerialNumber;
    }

    /// <summary>
    /// Gets a list of connected ENTTEC WIZ DMX devices via USB already wrapped in this class.
    /// </summary>
    /// <param name="outDevices">OUTPUT - List of DMX devices.</param>
    public void GetConnectedDevices(out List<IDMXDevice> outDevices)
    {
        // Always a fresh list, so a caller gets an empty list rather than null when nothing
        // matches.
        outDevices = new List<IDMXDevice>();

        uint numDevices = FTDIDll.UpdateListAndGetNumberOfDevices();

        for (int dev = 0; dev < numDevices; dev++)
        {
            // Go through each FTDI device to see if it is a ENTTEC WIZ device.
            if (FTDIDll.GetFTDIDeviceInfo((uint)dev, out FTDIDll.FTDIInfo deviceInfo) && (deviceInfo.id == 67351226))
            {
                // Open the device and send it the ENTTEC WIZ protocol to identify itself.
                IntPtr handle = FTDIDll.TryToOpenDevice(dev);

                try
                {
                    // Send the device ID request.
                    if (handle == IntPtr.Zero)
                    {
                        throw new Exception("Could not open the Enttec Wiz to request the device ID.");
                    }

                    // Without timeouts a silent device could block the Read below indefinitely.
                    if (!FTDIDll.SetTimeouts(handle, 1000, 1000))
                    {
                        throw new Exception("Could not set the read and write timeout delays.");
                    }

                    byte[] cmnd = new byte[] { 0, 6 };
                    if (!FTDIDll.Write(handle, cmnd))
                    {
                        throw new Exception("Could not send the request for the Enttec Wiz's device ID.");
                    }

                    byte[] ID_Response = new byte[14];
                    // A short read counts as failure; the reply must fill all 14 bytes.
                    if (FTDIDll.Read(handle, ID_Response) != ID_Response.Length)
                    {
                        throw new Exception("Could not read the response from the query for the Enttec Wiz's device ID.");
                    }

                    uint deviceNum = 0;
                    if (!TryParseDeviceId(ID_Response, out deviceNum))
                    {
                        throw new Exception("Poorly formed response from the Enttec Wiz's device ID.");
                    }

                    // We got a device!

                    FTDIDll.Close(ref handle);

                    IDMXDevice d = new FtdiDmxDevice2(deviceNum, deviceInfo.serialNum);
                    outDevices.Add(d);
                }
                catch (Exception ex)
                {
                    // A failure on one device is traced and the scan moves on to the next.
                    Trace.WriteLine(ex.ToString());
                }

                // Close the device if the code above failed.
                if (handle != IntPtr.Zero)
                {
                    FTDIDll.Close(ref handle);
                }
            }
        }
    }
    
    bool TryParseDeviceId(byte[] ID_Response, out uint outDeviceNum)
    {
        outDeviceNum = 0;

        if (ID_Response.Length < 14)
        {
            return false;
        }
        if (ID_Response[0] != 0 || ID_Response[1] != 6)
        {
            return false;
        }
        // Bytes 2 to 10 must spell the prefix; bytes 11 to 13 then carry three decimal digits,
        // e.g. "042" gives 42.
        if (System.Text.Encoding.UTF8.GetString(ID_Response, 2, "ENTT-WIZ-".Length) != @"ENTT-WIZ-")
        {
            return false;
        }

        var numberAsString = System.Text.Encoding.UTF8.GetString(ID_Response, 11, 3);
        return uint.TryParse(numberAsString, out outDeviceNum);
    }

    /// <summary>
    /// The type of DMX device e.g. Entetc Wiz.
    /// </summary>
    public string Type => @"Enttec Wiz";

    /// <summary>
    /// A unique description of the connected DMX device.
    /// </summary>
    public string UniqueName => deviceNumber.ToString();

    /// <summary>
    /// Sends a DMX frame via the wrapped device.
    /// </summary>
    public bool SendFrame(byte[] buffer)
    {
        if (!EnsureOpen())
        {
            return false;
        }

        // While the previous frame is still being written, this frame is dropped and success is
        // reported so callers keep sending.
        if (IsWritePending())
        {
            // Still writing!
            return true;
        }

        // The first two bytes are the message header.
        byte[] data = new byte[514];
        data[0] = 0; data[1] = 3;
        // buffer must hold no more than 512 bytes or CopyTo throws; a shorter buffer leaves the
        // remaining channels zero.
        buffer.CopyTo(data, 2);

        bool imm;
        if (FTDIDll.OverlappedWrite(handle, data, out imm, out overlapped))
        {
            // pendingBytes is set only on this path; otherwise the write already completed and
            // the call returns true without tracking it.
            if (imm)
            {
                writeStartMs = MiscSystemUtils.CurrentTimeMs;
                pendingBytes = (uint)data.Length;
                return true;
            }
            return true;
        }

        // Closing zeroes the handle, so the next EnsureOpen retries after the one-second throttle.
        FTDIDll.OverlappedClose(ref handle);
        return false;
    }

    public void Close()
    {
        // Spins until the write completes or IsWritePending's one-second timeout clears it.
        while (IsWritePending())
            ;
        FTDIDll.OverlappedClose(ref handle);
    }

    /// <summary>
    /// Gets a DMX frame from the wrapped device.
    /// </summary>
    public bool GetFrame(byte[] buffer)
    {
        if (!EnsureOpen())
        {
            return false;
        }

        // A pending write, including the read request below, must finish before a response is
        // read.
        if (IsWritePending())
        {
            // Still reading.
            return false;
        }

        // Reading takes two calls: this one sends the request and returns false, the next one
        // reads the reply.
        if (!readRequested)
        {
            // Request an RDM packet.
            byte[] cmnd = new byte[] { 0, 4 };
            if (!FTDIDll.OverlappedWrite(handle, cmnd, out bool imm, out overlapped))
            {
                Close();
                return false;
            }
            if (imm)
            {
                writeStartMs = MiscSystemUtils.CurrentTimeMs;
                pendingBytes = (uint)cmnd.Length;
            }
            readRequested = true;
            return false;
        }

        // The response is read on the next call.
        readRequested = false;
        if (!FTDIDll.OverlappedRead(handle, readBuffer, out bool imm2, out overlapped))
        {
            Close();
            return false;
        }

        if (imm2)
        {
            // Waits for the full 514-byte reply before copying.
            uint numBytesRead = (uint)readBuffer.Length;
            if (!FTDIDll.GetOverlappedResult(handle, numBytesRead, overlapped, true))
            {
                return false;
            }
        }

        // Copy the data to the buffer, but drop the first two bytes (header).
        for (int i = 0; i < 512; ++i)
        {
            buffer[i] = readBuffer[2 + i];
        }

        return true;
    }

    bool EnsureOpen()
    {
        if (handle != IntPtr.Zero)
        {
            return true;
        }

        // Try once a second to restart the device.
        long currTime = MiscSystemUtils.CurrentTimeMs;
        // A failed open is retried at most once per 1000 ms; calls in between return false
        // straight away.
        if (currTime < lastOpenAttemptMs + 1000)
        {
            return false;
        }
        lastOpenAttemptMs = currTime;

        return FTDIDll.OverlappedOpen(serialNumber, out handle);
    }

    bool IsWritePending()
    {
        if (pendingBytes == 0)
        {
            return false;
        }

        // Non-blocking check; true means the write finished and its slot is freed.
        if (FTDIDll.GetOverlappedResult(handle, pendingBytes, overlapped, false))
        {
            pendingBytes = 0;
            return false;
        }

        // A write still pending after 1000 ms is abandoned and the device closed, yet true is
        // still returned for this call.
        if (MiscSystemUtils.CurrentTimeMs > writeStartMs + 1000)
        {
            pendingBytes = 0;
            FTDIDll.OverlappedClose(ref handle);
        }

        return true;
    }
}
