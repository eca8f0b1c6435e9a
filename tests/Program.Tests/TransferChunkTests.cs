extern alias RemoteShell;

using System.IO.Compression;
using System.Text;
using Xunit;
using ZLibCompression = RemoteShell::ZLibCompression;

namespace Program.Tests;

// 004_Shell: file transfers send zlib-compressed chunks (ZLibCompression).
public class TransferChunkTests
{
    [Fact]
    public void ChunkCompressesAndDecompressesToTheSameBytes()
    {
        byte[] data = Encoding.UTF8.GetBytes(new string('a', 4000) + "tail");
        byte[] packed = ZLibCompression.Compress(data, CompressionLevel.Optimal);
        Assert.True(packed.Length < data.Length);
        Assert.Equal(data, ZLibCompression.Decompress(packed, data.Length));
        Assert.Empty(ZLibCompression.Compress(System.Array.Empty<byte>(), CompressionLevel.Optimal));
    }
}
