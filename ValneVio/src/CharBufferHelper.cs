/*
 * Copies a string into a zero-padded 12-char array; longer strings make CopyTo throw.
 */
using System;
using System.Collections.Generic;

internal static class CharBufferHelper
{
    public static char[] ToFixedCharArray(string in_name)
    {
        char[] result = new char[12];

        in_name.ToCharArray().CopyTo(result, 0);

        return result;

    }
}
