using System;
using System.Collections.Generic;
using System.Reflection;

namespace XamlGeneratedNamespace
{
	internal static class XamlStringDecoder
	{
		private static Dictionary<int, String> Cache;
		private static readonly object SyncRoot = new object();

		internal static String Decode(int Key, int Start, int Length)
		{
			lock (SyncRoot)
			{
				// Only the transformed Key is cached, so calls that share a Key but differ in
				// Start or Length get the first decoded string back.
				int Key_Detrans = Key ^ 0x0F7CAA2A;
				if (Cache != null &&
				    Cache.ContainsKey(Key_Detrans))
				    	return Cache[Key_Detrans];

				var OwnAssembly = Assembly.GetExecutingAssembly();
				byte[] Result = null;
				using (var InputStream = OwnAssembly.GetManifestResourceStream("1aa2c9d7dd0d428ca97040a619cd94f4"))
				{
					Result = new byte[InputStream.Length];
					InputStream.Read(Result, 0, Convert.ToInt32(InputStream.Length));
				}

				int StartPositionDetrans = Start;
				// The offset mixes in both halves of the eight-byte public key token. Changing the
				// signing key shifts every stored position, and unsigned builds use the fallback
				// constant.
				byte[] PublicKeyToken = OwnAssembly.GetName().GetPublicKeyToken();
				if (PublicKeyToken != null && PublicKeyToken.Length == 8)
				{
					int PT_A = System.BitConverter.ToInt32(PublicKeyToken, 0);
					int PT_B = System.BitConverter.ToInt32(PublicKeyToken, 4);
					StartPositionDetrans = (StartPositionDetrans ^ PT_A ^ PT_B);
				}
				else
					StartPositionDetrans = StartPositionDetrans ^ 0x2B5DF284;

				int LengthDetrans = Length ^ 0x5570ECA0;
				byte[] _Result = new byte[LengthDetrans];
				int SourceIndex = 0;
				for (int i = StartPositionDetrans; i < StartPositionDetrans + LengthDetrans; i++)
					_Result[SourceIndex++] = Result[i];

				byte[] XorArray = new byte[LengthDetrans];
				var Random = new System.Random(Key_Detrans);
				Random.NextBytes(XorArray);
				for (int i = 0; i < LengthDetrans; i++)
					_Result[i] = (byte)(_Result[i] ^ XorArray[i]);

				// The text is decoded as UTF-16, so the stored length should be an even byte
				// count.
				var _Ret = System.Text.Encoding.Unicode.GetString(_Result);

				if (Cache == null)
					Cache = new Dictionary<int, String>();

				Cache.Add(Key_Detrans, _Ret);
				return _Ret;
			}
		}
	}
}
