/*
 * Moves marshalable structures between a Stream and their raw byte form, sized by Marshal.SizeOf.
 * Both readers fill a byte buffer, pin it with fixed and let Marshal.PtrToStructure build the
 * struct, while the writer gets its bytes from MarshalUtils.ConvertStructureToByte.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ValneVio.SystemUtils
{
	public static class MarshalFileUtils
	{
		public static object ReadStructFromStream(Stream s, Type structType)
		{
			object ret_struct = Activator.CreateInstance(structType);

			int size = Marshal.SizeOf(ret_struct);

			byte[] data = new byte[size];

			int read = 0;
			// Read may return fewer bytes than requested, so this loops until the buffer is full
			// and throws EndOfStreamException if the stream ends first.
			while (read < data.Length)
			{
				int n = s.Read(data, read, data.Length - read);
				if (n <= 0)
					throw new EndOfStreamException();
				read += n;
			}

			unsafe
			{
				fixed (byte* p = data)
				{
					IntPtr ptr = (IntPtr)p;

					ret_struct = Marshal.PtrToStructure(ptr, structType);
				}
			}

			return ret_struct;
		}

		public static bool ReadStructFromStream<T>(Stream s, out T retStruct) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));

			if (size == 0)
			{
				retStruct = new T();
				return false;
			}

			byte[] data = new byte[size];

			// Only one Read call is made; if it returns fewer bytes, the result is false and
			// retStruct is a default struct.
			if (s.Read(data, 0, data.Length) != data.Length)
			{
				retStruct = new T();
				return false;
			}

			unsafe
			{
				fixed (byte* p = data)
				{
					IntPtr ptr = (IntPtr)p;
					retStruct = (T)Marshal.PtrToStructure(ptr, typeof(T));
				}
			}

			return true;
		}

		public static bool WriteStructToStream<T>(Stream s, T structObject) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));

			byte[] data = MarshalUtils.ConvertStructureToByte(structObject);

			s.Write(data, 0, data.Length);

			return true;
		}
	}
}
