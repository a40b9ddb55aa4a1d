/*
 * Supplies shared protocol and resource objects. GetEngine is synchronized: it creates one
 * ProtocolEngine on first use and wraps it in a new ProtocolSession on every call. GetStream
 * builds its stream once per thread, because the field is thread-static.
 */
using System;
using System.Runtime.CompilerServices;

using System.IO;

internal static class ResourceLoader
{
    private static ProtocolEngine engine;
    [ThreadStatic]
    private static Stream stream;
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static ProtocolSession GetEngine()
    {
        if (engine == null)
        {
            engine = new ProtocolEngine();
        }

        return new ProtocolSession(engine);
    }
    public static string GetResourceName()
    {
        return StringTable.aft(614170714);
    }
    public static Stream GetStream()
    {
        if (stream == null)
        {
            stream = StreamDecryptor.alb(typeof(ResourceLoader).Assembly.GetManifestResourceStream("23356f64e7e2419081a479819f65a190"), new byte[128], GetResourceName());
        }

        return stream;
    }
}
