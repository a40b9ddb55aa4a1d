/*
 * Produces strings by cutting a byte range out of an embedded resource and unmasking it, keyed by
 * three integer arguments. The first argument, XORed with a constant, becomes the id used both as
 * the cache key and as the seed for the mask generator. The second and third give the offset and
 * byte count after further XORs, the offset also depending on the assembly's public key token.
 * Calls are serialised by one lock, which covers the cache check, the decoding and the insertion.
 */
namespace ValneVio.Laser.LaserDebug
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Reflection;
    using global::System.Text;
    using global::System.Threading;

    internal static class DebugStringTable

    {
        private static Dictionary<int, string> cache;
        private static readonly Object syncRoot = new Object();

        internal static String DecodeDebugString(Int32 Key, Int32 Start,
            Int32 Length)
        {
            Monitor.Enter(syncRoot);
            try
            {
                var id =
                    Key ^ 1836219078;
                if (cache != null && cache.ContainsKey(id))
                    return cache[id];
                var assembly = Assembly.GetExecutingAssembly();
                Byte[] data;
                using (var stream = assembly.GetManifestResourceStream("a921f90dba4545909635c8dd9e8038e1"))
                {
                    data = new Byte[stream.Length];
                    stream.Read(data, 0, Convert.ToInt32(stream.Length));
                }

                var offset = Start;
                var token =
                    assembly.GetName()
                        .GetPublicKeyToken();
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    offset ^= low ^ high;
                }
                else offset ^= 1843803624;

                var count = Length ^ 306364998;
                var buffer = new Byte[count];
                var index = 0;
                // The copy reads data[offset] through data[offset + count - 1]; a range outside
                // the resource throws IndexOutOfRangeException, and then no cache entry is added.
                for (var position = offset; position < offset + count; position++) buffer[index++] = data[position];
                var mask = new byte[count];
                var generator = new Random(id);
                generator.NextBytes(mask);
                for (var i = 0; i < count; i++)
                    buffer[i] ^= mask[i];
                var text = Encoding.Unicode.GetString(buffer);
                if (cache == null)

                    cache = new Dictionary<Int32, String>();

                // Add never meets a duplicate id here, because the hit check above runs under the
                // same lock.
                cache.Add(id, text);

                return text;
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }
    }
}
