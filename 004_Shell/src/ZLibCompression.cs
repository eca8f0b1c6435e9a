using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

/// <summary>
/// zlib helpers; empty input, and null input when decompressing, give an empty array instead of a
/// header-only stream.
/// </summary>
internal static class ZLibCompression
{
    public static byte[] Compress(ReadOnlySpan<byte> input, CompressionLevel level)
    {
        if (input.IsEmpty)
        {
            return Array.Empty<byte>();
        }

        using (MemoryStream output = new MemoryStream())
        {
            // The ZLibStream must be disposed before ToArray, because disposal writes the final
            // block and checksum; reading earlier gives truncated output.
            using (ZLibStream zlibStream = new ZLibStream(output, level))
            {
                zlibStream.Write(input);
            }

            return output.ToArray();
        }
    }

    /// <summary>
    /// expectedSize is not read; the output grows to whatever the stream holds.
    /// </summary>
    public static byte[] Decompress(byte[] compressedData, int expectedSize)
    {
        if (compressedData == null || compressedData.Length == 0)
        {
            return Array.Empty<byte>();
        }

        using (MemoryStream input = new MemoryStream(compressedData))
        using (ZLibStream zlibStream = new ZLibStream(input, CompressionMode.Decompress))
        using (MemoryStream output = new MemoryStream())
        {
            zlibStream.CopyTo(output);
            return output.ToArray();
        }
    }

    public static async Task<byte[]> CompressAsync(ReadOnlyMemory<byte> input, CompressionLevel level)
    {
        if (input.IsEmpty)
        {
            return Array.Empty<byte>();
        }

        using (MemoryStream output = new MemoryStream())
        {
            // As in Compress, leaving this block first flushes the trailer into output.
            using (ZLibStream zlibStream = new ZLibStream(output, level))
            {
                await zlibStream.WriteAsync(input);
            }

            return output.ToArray();
        }
    }

    public static async Task<byte[]> DecompressAsync(byte[] compressedData, int expectedSize)
    {
        if (compressedData == null || compressedData.Length == 0)
        {
            return Array.Empty<byte>();
        }

        using (MemoryStream input = new MemoryStream(compressedData))
        using (ZLibStream zlibStream = new ZLibStream(input, CompressionMode.Decompress))
        using (MemoryStream output = new MemoryStream())
        {
            await zlibStream.CopyToAsync(output);
            return output.ToArray();
        }
    }
}
