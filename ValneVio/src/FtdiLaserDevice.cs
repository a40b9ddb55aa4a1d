using System;
using System.Collections;

using ValneVio.Laser.Output;
using ValneVio.Communications;
using ValneVio.Laser;

/// <summary>
/// This class represents a FTDI USB Device 
/// </summary>
sealed class FtdiLaserDevice : ValneVio.Laser.Output.ILDevice
{
    private string identifier;
    private bool pending;
    private int nberrors;
    private unsafe byte* deviceHandle = (byte*)null;
    /// <summary>
    /// Sized for a full output frame, although the setup frame uses only its first 8 bytes.
    /// </summary>
    private byte[] outMem = new byte[28008];

    public FtdiLaserDevice()
    {
    }

    #region ILDevice interface

    /// <summary>
    /// Return true if the device is connected
    /// </summary>
    public bool IsConnected { get { return true; } }   // FTDI interfaces are always reported as connected.

    /// <summary>
    /// Close the connection to the device
    /// </summary>
    public unsafe void Close()
    {
        // Close may be called more than once; clearing the handle makes the later calls do
        // nothing.
        if(deviceHandle != (byte*)null)
        {
            FtdDriver.CloseDevice(deviceHandle);
            deviceHandle = (byte*)null;
        }
    }

    /// <summary>
    /// Gets the Identifier of this device. And identifier is a string that identify uniquely a device.
    /// </summary>
    /// <returns></returns>
    public string GetIdentifier()
    {
        return identifier;

    }

    /// <summary>
    /// Send a frame to the device.
    /// </summary>
    /// <param name="fr">The frame to be sent.</param>
    /// <returns></returns>
    public bool SendFrameOut(LFrame fr)
    {
        
        // Frames are not transmitted; this always reports success.
        return true;
    }
   

    #endregion
    // constructor -> should only be called by EnumerateDevices
    unsafe FtdiLaserDevice(byte* h, string id)
    {
        // Takes over the native handle, which Close releases.
        deviceHandle = h;
        identifier = id;
      
           }

    #region creation of all the USB ILDevices
    /// <summary>
    /// Create a new Array with all the Devices available
    /// </summary>
    /// <returns></returns>
    public static unsafe  ArrayList EnumerateDevices()
    {
        int i;
        ArrayList l;
        byte* ftHandle = (byte*)null;
        string id = string.Empty;

        l = new ArrayList();
        int count = FtdDriver.GetDeviceCount();
        for (i = 0; i < count; i++)
        {
           // Only devices whose details could be read are added; others are skipped without an
           // error.
           if (FtdDriver.GetInfo(i, ref ftHandle, ref id))
            {
                FtdiLaserDevice d = new FtdiLaserDevice(ftHandle, id);                        
                l.Add(d);
            }
        }

        return l;
    }

    /// <summary>
    /// Writes the 8-byte setup header; failures are counted in nberrors rather than returned, so
    /// the result is always true.
    /// </summary>
    public   unsafe  bool SendSetupFrame()
    {
        outMem[0] = (byte)0x00; outMem[1] = (byte)0x03; outMem[2] = (byte)0x00; outMem[3] = (byte)0x80;
        outMem[4] = (byte)0x00; outMem[5] = (byte)0x80; outMem[6] = (byte)0x00; outMem[7] = (byte)00; 
        // outMem is pinned so the native write sees a stable address.
        fixed (byte* ptr = outMem)
         {
             unsafe
             {
                 // With no open handle nothing is sent and no error is counted.
                 if (deviceHandle != (byte*)null)
                     if (!FtdDriver.WriteDevice(deviceHandle, ptr, 8 )) // NB of values = NB Channels + NB CHunks + NB internal stream command
                         nberrors++;
              
             }
         }
         return true;
    }
    public int GetNumberOfErrors()
    {
        return nberrors;
    }
    #endregion
}
