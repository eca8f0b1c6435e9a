// Stand-in for the native bitmap codec (ShellNative.DecompressBitmap) of the remote screen, which is
// not in the repo. Its format here: runs of one 3-byte pixel (B, G, R), each written as
// [run length 1..255][B][G][R]. The device stand-in compresses with CompressBitmap, the client
// decodes with DecompressBitmap.
using System;

public static class ShellNative
{
    /// <summary>Decodes src (srcLength bytes) into dst, a width x height 3-byte-per-pixel buffer of
    /// dstSize bytes; dstSize is set to the bytes written. False when the data does not fit.</summary>
    public static unsafe bool DecompressBitmap(IntPtr src, uint srcLength, IntPtr dst, ref uint dstSize, int width, int height)
    {
        var input = (byte*)src;
        var output = (byte*)dst;
        var capacity = Math.Min(dstSize, (uint)(width * height * 3));
        uint written = 0;
        for (uint i = 0; i + 3 < srcLength; i += 4)
        {
            var run = input[i];
            if (written + run * 3u > capacity)
            {
                dstSize = written;
                return false;
            }

            for (var r = 0; r < run; r++)
            {
                output[written++] = input[i + 1];
                output[written++] = input[i + 2];
                output[written++] = input[i + 3];
            }
        }

        dstSize = written;
        return written == capacity;
    }

    /// <summary>Encodes 3-byte pixels (B, G, R) into runs.</summary>
    public static byte[] CompressBitmap(byte[] pixels)
    {
        var output = new System.IO.MemoryStream();
        for (var i = 0; i + 2 < pixels.Length;)
        {
            var run = 1;
            while (run < 255 && i + (run * 3) + 2 < pixels.Length
                   && pixels[i + (run * 3)] == pixels[i] && pixels[i + (run * 3) + 1] == pixels[i + 1] && pixels[i + (run * 3) + 2] == pixels[i + 2])
            {
                run++;
            }

            output.WriteByte((byte)run);
            output.Write(pixels, i, 3);
            i += run * 3;
        }

        return output.ToArray();
    }
}
