/*
 * Converts between an IP address and a long whose low 32 bits hold its first four bytes, most
 * significant first. For example, bytes {1,2,3,4} become 0x01020304 = 16909060, and the reverse
 * method turns that number back into those bytes.
 */
namespace ValneVio.Ethernet
{
    using System.Net;

    public static class IPExtension
    {
        /// <summary>
        /// Invert long
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static long ToLongInverted(this IPAddress ip)
        {
            long ln = 0;

            var parts = ip.GetAddressBytes();

            for (int i = 0; i < 4; i++)
            {
                ln |= (long)parts[i] << ((3 - i) * 8);
            }

            return ln;
        }

        /// <summary>
        /// Bits above the low 32 are dropped by the byte casts, and bytes[0] takes bits 24 to 31.
        /// </summary>
        public static IPAddress LongToByteAddressInverted(long ip)
        {
            byte[] bytes = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                bytes[i] = (byte) (ip >> ((3 - i) * 8));
            }

            return new IPAddress(bytes);
        }
    }
}
