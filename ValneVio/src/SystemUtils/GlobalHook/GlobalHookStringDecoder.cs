using System;
using System.Collections.Generic;
using System.Reflection;

namespace SystemUtils.GlobalHook
{
	internal static class GlobalHookStringDecoder
	{
		private static Dictionary<int, String> Cache;
		private static readonly object SyncRoot = new object();

		internal static String Decode(int Key, int Start, int Length)
		{
			lock (SyncRoot)
			{
				// The cache is keyed only by the transformed Key, so repeating a Key with
				// different Start or Length still returns the cached first result.
				int Key_Detrans = Key ^ 0x36750DEF;
				if (Cache != null &&
				    Cache.ContainsKey(Key_Detrans))
				    	return Cache[Key_Detrans];

				var OwnAssembly = Assembly.GetExecutingAssembly();
				byte[] Result = null;
				using (var InputStream = OwnAssembly.GetManifestResourceStream("bebe4a531e7c492ca03e9225801ff864"))
				{
					Result = new byte[InputStream.Length];
					InputStream.Read(Result, 0, Convert.ToInt32(InputStream.Length));
				}

				int StartPositionDetrans = Start;
				// The start offset is tied to the assembly's public key token. Signing with a
				// different key shifts all offsets, and an unsigned assembly falls back to the
				// constant.
				byte[] PublicKeyToken = OwnAssembly.GetName().GetPublicKeyToken();
				if (PublicKeyToken != null && PublicKeyToken.Length == 8)
				{
					int PT_A = System.BitConverter.ToInt32(PublicKeyToken, 0);
					int PT_B = System.BitConverter.ToInt32(PublicKeyToken, 4);
					StartPositionDetrans = (StartPositionDetrans ^ PT_A ^ PT_B);
				}
				else
					StartPositionDetrans = StartPositionDetrans ^ 0x4D15A3D7;

				int LengthDetrans = Length ^ 0x25CC63A1;
				byte[] _Result = new byte[LengthDetrans];
				int SourceIndex = 0;
				// A start or length outside the resource bytes throws IndexOutOfRangeException,
				// and nothing is cached.
				for (int i = StartPositionDetrans; i < StartPositionDetrans + LengthDetrans; i++)
					_Result[SourceIndex++] = Result[i];

				byte[] XorArray = new byte[LengthDetrans];
				// The XOR mask is regenerated from System.Random with the key as seed, so it must
				// match the bytes produced when the resource was built.
				var Random = new System.Random(Key_Detrans);
				Random.NextBytes(XorArray);
				for (int i = 0; i < LengthDetrans; i++)
					_Result[i] = (byte)(_Result[i] ^ XorArray[i]);

				var _Ret = System.Text.Encoding.Unicode.GetString(_Result);

				if (Cache == null)
					Cache = new Dictionary<int, String>();

				Cache.Add(Key_Detrans, _Ret);
				return _Ret;
			}
		}
	}
}
