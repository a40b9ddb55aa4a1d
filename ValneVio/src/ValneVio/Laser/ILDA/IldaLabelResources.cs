/*
 * Returns text held in a byte resource embedded in the running assembly, addressed by three
 * integer arguments. Key is XORed with a fixed constant into an id that both keys a class-wide
 * cache and seeds a System.Random mask. Start and Length are XORed with further values to pick a
 * byte slice of the resource. The slice is XORed with the mask bytes and read as UTF-16 text.
 * Every call runs under one lock, so the resource is read only on a cache miss and each id is
 * stored once.
 */
namespace ValneVio.Laser.ILDA
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Reflection;
    using global::System.Text;
    using global::System.Threading;

    internal static class IldaLabelResources

    {
        /// <summary>
        /// Null until the first miss, and touched only while syncRoot is held.
        /// </summary>
        private static Dictionary<int, string> cache;
        private static readonly Object syncRoot = new Object();

        internal static String DecodeIldaLabel(Int32 Key, Int32 Start,
            Int32 Length)
        {
            Monitor.Enter(syncRoot);
            try
            {
                var id =
                    Key ^ 1307882958;
                if (cache != null && cache.ContainsKey(id))
                    return cache[id];
                var assembly = Assembly.GetExecutingAssembly();
                Byte[] data;
                using (var stream = assembly.GetManifestResourceStream("7cba48b3603e4127ac24e61584ec1a6d"))
                {
                    data = new Byte[stream.Length];
                    stream.Read(data, 0, Convert.ToInt32(stream.Length));
                }

                var offset = Start;
                var token =
                    assembly.GetName()
                        .GetPublicKeyToken();
                // A strong-named assembly's eight-byte token supplies the offset key, made by
                // XORing its two 32-bit halves; any other token falls back to a constant.
                if (token != null && token.Length == 8)
                {
                    var low = BitConverter.ToInt32(token, 0);
                    var high = BitConverter.ToInt32(token, 4);
                    offset ^= low ^ high;
                }
                else offset ^= 679674291;

                var count = Length ^ 1880652989;
                var buffer = new Byte[count];
                var index = 0;
                for (var position = offset; position < offset + count; position++) buffer[index++] = data[position];
                var mask = new byte[count];
                var generator = new Random(id);
                generator.NextBytes(mask);
                for (var i = 0; i < count; i++)
                    buffer[i] ^= mask[i];
                var text = Encoding.Unicode.GetString(buffer);
                if (cache == null) cache = new Dictionary<Int32, String>();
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
