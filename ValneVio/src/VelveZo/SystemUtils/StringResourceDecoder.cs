using System;
using System.Collections.Generic;
using System.Reflection;

namespace VelveZo.SystemUtils
{
	internal static class StringResourceDecoder
	{
		private static Dictionary<int, String> Cache;
		private static readonly object SyncRoot = new object();

		internal static String Decode(int Key, int Start, int Length)
		{
			lock (SyncRoot)
			{
				// The cache is keyed only by the transformed Key, so a later call with the same
				// Key returns the first string even if Start and Length differ.
				int Key_Detrans = Key ^ 0x44C6A1B5;
				if (Cache != null &&
				    Cache.ContainsKey(Key_Detrans))
				    	return Cache[Key_Detrans];

				var OwnAssembly = Assembly.GetExecutingAssembly();
				byte[] Result = null;
				using (var InputStream = OwnAssembly.GetManifestResourceStream("ae0b759fee704a1484c5d94f9d0d5aaa"))
				{
					Result = new byte[InputStream.Length];
					InputStream.Read(Result, 0, Convert.ToInt32(InputStream.Length));
				}

				int StartPositionDetrans = Start;
				// The start offset depends on the signing key. Re-signing the assembly with
				// another key moves every offset, and an unsigned build uses the fixed constant
				// instead.
				byte[] PublicKeyToken = OwnAssembly.GetName().GetPublicKeyToken();
				if (PublicKeyToken != null && PublicKeyToken.Length == 8)
				{
					int PT_A = System.BitConverter.ToInt32(PublicKeyToken, 0);
					int PT_B = System.BitConverter.ToInt32(PublicKeyToken, 4);
					StartPositionDetrans = (StartPositionDetrans ^ PT_A ^ PT_B);
				}
				else
					StartPositionDetrans = StartPositionDetrans ^ 0x0D115DB1;

				int LengthDetrans = Length ^ 0x7912BDC1;
				byte[] _Result = new byte[LengthDetrans];
				int SourceIndex = 0;
				for (int i = StartPositionDetrans; i < StartPositionDetrans + LengthDetrans; i++)
					_Result[SourceIndex++] = Result[i];

				byte[] XorArray = new byte[LengthDetrans];
				// The mask comes from System.Random seeded with the key, so decoding relies on
				// that generator giving the same bytes for a given seed.
				var Random = new System.Random(Key_Detrans);
				Random.NextBytes(XorArray);
				for (int i = 0; i < LengthDetrans; i++)
					_Result[i] = (byte)(_Result[i] ^ XorArray[i]);

				// The bytes are read as UTF-16, so the decoded length should be even.
				var _Ret = System.Text.Encoding.Unicode.GetString(_Result);

				if (Cache == null)
					Cache = new Dictionary<int, String>();

				Cache.Add(Key_Detrans, _Ret);
				return _Ret;
			}
		}
	}
}
