/*
 * Reinterprets a value passed by reference as a read-only span of another element type with the
 * caller's length, without copying the value or checking that the length fits it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal sealed class SpanHelper
{
    internal static ReadOnlySpan<TElement> CreateSpan<TBuffer, TElement>(in TBuffer buffer, int length)
    {
        ref TElement reference = ref Unsafe.As<TBuffer, TElement>(ref Unsafe.AsRef<TBuffer>(in buffer));
        return MemoryMarshal.CreateReadOnlySpan(ref reference, length);
    }
}
