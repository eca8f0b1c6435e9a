/*
 * Compares two byte arrays by content: null input throws, the same instance or equal lengths with
 * matching bytes in order give true, and the loop stops at the first differing byte.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>With a view Class to Validate Value</summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ByteArrayUtil
{
    internal static bool BytesEqual(byte[] first, byte[] second)
    {
        if (first == null || second == null)
            throw new ArgumentNullException();
        if (first == second)
            return true;
        if (first.Length != second.Length)
            return false;
        for (int index = 0; index < first.Length; index++)
        {
            if (first[index] != second[index])
                return false;
        }
        return true;
    }
}
