/*
 * Low-level marshaling helpers: byte-offset pointer arithmetic, struct to byte array conversion in
 * both directions through a temporary unmanaged buffer, walking a native array of structs, and
 * copying ASCII text into and out of fixed-length byte buffers.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;

namespace ValneVio.SystemUtils
{

	public class MarshalUtils
	{
		public MarshalUtils()
		{
		}

		public static IntPtr IntPtrOffset(IntPtr src, int offset)
		{
			unsafe
			{
				return (IntPtr)(((byte*)((IntPtr)src)) + offset);
			}
		}

		public static bool ConvertArrayOfStructs(IntPtr pStructsArray, uint numOfStructs, Type destType,
										  out ArrayList finalStructs)
		{
			finalStructs = new ArrayList();
			int increment = 0;

			// Elements are read as packed back to back, Marshal.SizeOf(destType) bytes apart; with
			// a 12-byte type the third element is read at offset 24. A count of zero gives an
			// empty list.
			for (uint i = 0; i < numOfStructs; ++i)
			{
				IntPtr p = MarshalUtils.IntPtrOffset(pStructsArray, increment);
				finalStructs.Add(Marshal.PtrToStructure(p, destType));
				increment += Marshal.SizeOf(destType);
			}

			return true;
		}

		public static object ConvertByteToStruct(byte[] array, int offset, Type structType)
		{
			int size = Marshal.SizeOf(Activator.CreateInstance(structType));
			IntPtr ptr = Marshal.AllocHGlobal(size);

			Marshal.Copy(array, offset, ptr, size);

			object ret = Marshal.PtrToStructure(ptr, structType);

			Marshal.FreeHGlobal(ptr);

			return ret;
		}

		public static byte[] ConvertStructureToByte(object structure)
		{
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

			Marshal.StructureToPtr(structure, ptr, false);

			byte[] ret = new byte[Marshal.SizeOf(structure)];

			Marshal.Copy(ptr, ret, 0, Marshal.SizeOf(structure));

			Marshal.FreeHGlobal(ptr);

			return ret;
		}

		public static void ConvertStringToFixedByteArray(string str, byte[] array)
		{
			byte[] strArray = Encoding.ASCII.GetBytes(str);

			// Copies up to the shorter of the two lengths, and bytes of array past the string keep
			// their old values, so no terminator is written: "AB" into a 4-byte array changes only
			// the first two bytes.
			for (int i = 0; i < array.Length && i < strArray.Length; i++)
			{
				array[i] = strArray[i];
			}
		}

		public static unsafe void ConvertStringToFixedByteArray(string str, byte* array, int length)
		{
			byte[] strArray = Encoding.ASCII.GetBytes(str);

			for (int i = 0; i < length && i < strArray.Length; i++)
			{
				array[i] = strArray[i];
			}
		}

		public static unsafe string ConvertByteArrayToString(byte* pStr, int maxLength)
		{
			string ret = string.Empty;

			// Stops at the first zero byte or after maxLength bytes, and each byte becomes the
			// char with the same code value.
			for (int i = 0; i < maxLength; i++)
			{
				if (pStr[i] == 0)
				{
					break;
				}

				ret += ((char)pStr[i]).ToString();
			}

			return ret;
		}
	}
}
