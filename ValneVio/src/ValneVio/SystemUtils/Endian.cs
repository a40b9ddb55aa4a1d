namespace ValneVio.SystemUtils
{
    public static class Endian
    {
        /// <summary>Swaps the two bytes, turning a big-endian value into host order and back.</summary>
        public static ushort Swap(ushort value)
        {
            return (ushort)((value << 8) | (value >> 8));
        }
    }
}
