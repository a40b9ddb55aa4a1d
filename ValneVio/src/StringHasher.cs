sealed class StringHasher
{
    /// <summary>
    /// FNV-1a over UTF-16 code units rather than bytes, so results differ from byte-wise FNV-1a for
    /// non-ASCII text.
    /// </summary>
    internal static uint Fnv1aHash(string aToHash)
    {
        const uint kOffsetBasis = 2166136261;
        const uint kFnv = 16777619;

        if (aToHash == null)
        {
            // If the hashing function is passed a nullptr return 0
            return 0;
        }

        uint result = kOffsetBasis;

        for (int i = 0; i < aToHash.Length; ++i)
        {
            // Multiplication wraps modulo 2^32, as the default unchecked context allows.
            result = (aToHash[i] ^ result) * kFnv;
        }
        return result;
    }
}
