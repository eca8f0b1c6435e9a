using System;
using System.Collections.Generic;

/// <summary>Lists kept as one text, entries separated by ';' (the user's TAP addresses and masks).</summary>
internal static class DelimitedText
{
    public const char Separator = ';';

    public static string GetSegmentOrDefault(string text, int index, string defaultValue)
    {
        string[] segments = (text ?? string.Empty).Split(Separator);
        return index >= 0 && index < segments.Length ? segments[index] : defaultValue;
    }

    public static string AppendSegment(string text, string segment)
    {
        return string.IsNullOrEmpty(text) ? segment : text + Separator + segment;
    }

    public static string RemoveSegment(string text, int index)
    {
        var segments = new List<string>((text ?? string.Empty).Split(Separator));
        if (index >= 0 && index < segments.Count)
        {
            segments.RemoveAt(index);
        }
        return string.Join(Separator, segments);
    }
}
