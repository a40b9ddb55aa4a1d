using System.Runtime.InteropServices;
using System;
using System.Threading;
using FtStatus = ValneVio.DMX.FtdiInterop.FT_STATUS;

internal sealed partial class FtdiDevice
{
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_Open(uint uiPort, ref uint pHandle);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_Close(uint pHandle);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_Read(uint pHandle, IntPtr pcBufRead, uint dwBufSize, ref uint BytesReturned);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_Write(uint pHandle, IntPtr pcBufWrite, uint BytesToWrite, ref uint BytesReturned);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_SetDataCharacteristics(uint FT_Handle, byte CWordLength, byte CStopBits, byte CParity);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_SetFlowControl(uint FT_Handle, char CFlowControl, byte XON, byte XOFF);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_GetModemStatus(uint FT_Handle, ref uint pdwModemStatus);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_Purge(uint FT_Handle, uint dwMask);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_ClrRts(uint FT_Handle);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_SetBreakOn(uint FT_Handle);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_SetBreakOff(uint FT_Handle);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_GetStatus(uint FT_Handle, ref uint pdwModemStatus, ref uint pdwRXBytesReturned, ref uint pdwTXBytesReturned);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_ResetDevice(uint FT_Handle);
	[DllImport("FTD2XX.dll")]
	public static extern FtStatus FT_SetDivisor(uint FT_Handle, char dwValue);
	[DllImport("FTD2XX.dll")]
	public static extern unsafe FtStatus FT_GetDeviceInfo(uint FT_Handle, uint* FT_Device,
		uint* lpdwID, byte* SerialNumber, byte* Description, byte** Dummy);

	/// <summary>
	/// Handle filled in by FT_Open in StartDevice and shared by every static call in this class.
	/// </summary>
	public static uint deviceHandle;
	/// <summary>
	/// Each native call overwrites this, so it only reflects the most recent step.
	/// </summary>
	public static FtStatus lastStatus;

	// DMX data buffer
	public static byte[] outputBuffer = new byte[513];

    public static bool isConnected = false;
    public static bool isStarted = false;
    public static int bytesWritten = 0;

	// Opens the device and starts the output thread
	public static void StartDevice()
	{
		// The device index is 0
		deviceHandle = 0;
		// The port index passed is 0, so only the first adapter in the driver's list is opened.
		lastStatus = FT_Open(0, ref deviceHandle);

        // The loop runs on its own thread so StartDevice returns at once; a failed open shows up
        // only through lastStatus.
        Thread breakThread = new Thread(RunDeviceLoop);
        breakThread.IsBackground = true;
        breakThread.Start();
    }

    /// <summary>
    /// index must be within 0..512 of outputBuffer, otherwise the array access throws.
    /// </summary>
    public static void SetOutputByte(int index, byte data)
    {
        if (outputBuffer != null)
        {
            outputBuffer[index] = data;
        }
    }

	// Sets up the port, toggles the DMX break line and sends the buffer
	public static void RunDeviceLoop()
	{
		try
		{
			// Set up the port
			ConfigureDevice();

            // On the first pass only the last ConfigureDevice step (the second purge) is checked;
            // earlier failures are overwritten. Frames repeat while the latest call succeeds.
            while (lastStatus == FtStatus.FT_OK)
            {
                // Set break on
                lastStatus = FT_SetBreakOn(deviceHandle);
                // Set break off
                lastStatus = FT_SetBreakOff(deviceHandle);
                // All 513 bytes are written, so slot 0 is sent ahead of the 512 channel bytes.
                bytesWritten = FtdiDevice.WriteBuffer(deviceHandle, outputBuffer, outputBuffer.Length);

                Thread.Sleep(25);
            }
        }
        catch(Exception e) { Console.WriteLine(e); }
	}


    /// <summary>
    /// Copies packet into unmanaged memory for FT_Write and returns the count the driver reports,
    /// or 0 if copying throws.
    /// </summary>
    public static int WriteBuffer(uint handle, byte[] packet, int size)
    {
        try
        {
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // size must not exceed packet.Length, or Marshal.Copy throws and the method
                // returns 0.
                Marshal.Copy(packet, 0, ptr, size);
                uint write = 0;

                // Send the packet
                lastStatus = FT_Write(handle, ptr, (uint)size, ref write);
                return (int) write;
            }
            finally
            {
                // Freed in finally so the block is released even when FT_Write throws.
                Marshal.FreeHGlobal(ptr);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return 0;
        }
    }

	/// <summary>
	/// The order matters: reset first, then line settings, then purges, so stale bytes from before
	/// the reset are dropped.
	/// </summary>
	public static void ConfigureDevice()
	{
        // Reset device
        lastStatus = FT_ResetDevice(deviceHandle);

        //Sets divisor
        lastStatus = FT_SetDivisor(deviceHandle, (char)12);

        // Set data characteristics - Data bits, Stop bits, Parity
        lastStatus = FT_SetDataCharacteristics(deviceHandle, 8, 2, 0);

        // Set flow control - none
        lastStatus = FT_SetFlowControl(deviceHandle, (char)0, 0x0, 0x0);

        // Clear Request To Send
        lastStatus = FT_ClrRts(deviceHandle);

        // Purge transmit and receive buffers
        lastStatus = FT_Purge(deviceHandle, 2);
        // Mask 2 and mask 1 are sent as separate calls, clearing the two driver buffers one after
        // the other.
        lastStatus = FT_Purge(deviceHandle, 1);
	}
}
