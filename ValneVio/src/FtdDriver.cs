/*
 * Exposes three calls from the native FTD2XX library through P/Invoke: counting devices, closing
 * one and writing to one, with the device handle passed through as an opaque pointer.
 */
using System.Runtime.InteropServices;

internal sealed unsafe class FtdDriver
{
	private unsafe byte* handle = null;

	[DllImport("FTD2XX.dll", EntryPoint = "FT_ListDevices")]
	private static extern unsafe int ListDevices(byte* p0, byte* p1, uint p2);

	[DllImport("FTD2XX.dll", EntryPoint = "FT_CreateDeviceInfoList")]
	private static extern unsafe int CreateDeviceInfoList(uint* p0);

	[DllImport("FTD2XX.dll", EntryPoint = "FT_GetDeviceInfoDetail")]
	private static extern unsafe int GetDeviceInfoDetail(uint p0, uint* p1, uint* p2, uint* p3, uint* p4, byte* p5, byte* p6, byte** p7);

	[DllImport("FTD2XX.dll", EntryPoint = "FT_Open")]
	private static extern unsafe int Open(int p0, byte** p1);

	[DllImport("FTD2XX.dll", EntryPoint = "FT_Close")]
	private static extern unsafe int Close(byte* p0);

	[DllImport("FTD2XX.dll", EntryPoint = "FT_Write")]
	private static extern unsafe int Write(byte* p0, byte* p1, uint p2, uint* p3);

	[DllImport("FTD2XX.dll", EntryPoint = "FT_SetTimeouts")]
	private static extern unsafe int SetTimeouts(byte* p0, uint p1, uint p2);

	public static unsafe int GetDeviceCount()
	{
		uint count = 0u;
		int status = CreateDeviceInfoList(&count);
		// Any nonzero status from the library is reported as zero devices.
		if (status != 0)
		{
			return 0;
		}
		return (int)count;
	}

	public static unsafe void CloseDevice(byte* device)
	{
		Close(device);
	}

	public static unsafe bool WriteDevice(byte* device, byte* buffer, uint length)
	{
		uint written = 0u;
		int status = Write(device, buffer, length, &written);
		if (status != 0)
		{
			return false;
		}
		// A write succeeds only when the status is zero and every requested byte was written; a
		// partial write returns false and is not retried.
		if (written != length)
		{
			return false;
		}
		return true;
	}
}
