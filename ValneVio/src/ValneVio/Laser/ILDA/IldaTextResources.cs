/*
 * Looks up strings by an encoded triple of integers and decodes them from a manifest resource of
 * this assembly. The id derived from Key gates a shared cache and seeds the System.Random whose
 * bytes are XORed over the selected slice, so a given id reproduces the same mask. Start and
 * Length become the slice offset and byte count after their own XORs, and the result is decoded as
 * UTF-16. A single lock serialises lookups, cache creation and insertion.
 */
namespace ValneVio.Laser.ILDA
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Reflection;
    using global::System.Text;
    using global::System.Threading;

    internal static class IldaTextResources
    {
        private static Dictionary<int, string> cache;
        private static readonly Object syncRoot = new Object();

        internal static String DecodeIldaString(Int32 Key, Int32 Start,
            Int32 Length)
        {
            Monitor.Enter(syncRoot);
            try
            {
                var id =
                    Key ^ 1179360190;
                // A hit returns before the resource is opened, and the finally block still
                // releases the lock.
                if (cache != null &&
                    cache.ContainsKey(id))
                    return cache[id];
                var assembly = Assembly.GetExecutingAssembly();
                Byte[] data;
                using (var stream = assembly.GetManifestResourceStream("eb3b858625b54bdc9d5d0f9e5fbe030e"))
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
                else offset ^= 717294592;

                // count is a number of bytes, so an even value gives whole UTF-16 characters; for
                // example 6 bytes decode to 3 characters.
                var count = Length ^ 131381464;
                var buffer = new Byte[count];
                var index = 0;
                for (var position = offset; position < offset + count; position++) buffer[index++] = data[position];
                var mask = new byte[count];
                var generator = new Random(id);
                generator.NextBytes(mask);
                for (var i = 0; i < count; i++)
                    buffer[i] ^= mask[i];
                var text = Encoding.Unicode.GetString(buffer);
                if (cache == null)
                    cache = new Dictionary<Int32, String>();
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
