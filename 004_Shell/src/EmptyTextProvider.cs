/*
 * Display-name provider that always yields an empty string.
 */
using System;

sealed class EmptyTextProvider : IDisplayNameProvider
{
    public string GetDisplayName()
    {
        return String.Empty;
    }
}
