/*
 * Computes a 16-byte digest of bytes or UTF-8 strings by buffering input into 64-byte blocks and
 * mixing each full block into four 32-bit state words. Update fills _inputBuffer and calls
 * Transform as each block completes, while _totalBytesRead gives both the fill position and the
 * message length. Final pads the input, appends that length, and serialises the state. Every
 * public Compute method runs this on a fresh instance, so the instance it is called on is never
 * changed.
 */
using System;
using System.Text;

#pragma warning disable IDE1006

internal sealed class DigestComputer
{
    /// <summary>
    /// Running state of four words: Transform adds into it, and Final writes it out as the digest.
    /// </summary>
    private readonly uint[] _checksumTable;

    /// <summary>
    /// Partial block awaiting transformation; the next free slot is _totalBytesRead % 64.
    /// </summary>
    private byte[] _inputBuffer;

    /// <summary>
    /// Scratch space for the sixteen little-endian words of the current block; every Transform
    /// rewrites it, so the copy constructor does not clone it.
    /// </summary>
    private readonly uint[] _inputBufferTable;

    /// <summary>
    /// Count of bytes fed so far: modulo 64 it is the buffer fill, and times 8 it is the bit length
    /// that Final appends.
    /// </summary>
    private long _totalBytesRead;

    public DigestComputer()
    {
        _checksumTable = new uint[4];
        _inputBuffer = new byte[64];
        _inputBufferTable = new uint[16];

        // Reset runs after the arrays are allocated because it writes into them.
        Reset();
    }

    /// <summary>
    /// this() runs first; the state and buffer are then replaced with copies, so the clone and the
    /// source can be updated independently.
    /// </summary>
    private DigestComputer(DigestComputer clone) : this()
    {
        _checksumTable = (uint[])clone._checksumTable.Clone();
        _inputBuffer = (byte[])clone._inputBuffer.Clone();
        _totalBytesRead = clone._totalBytesRead;
    }

    #region Clone

    public object Clone() => new DigestComputer(this);

    #endregion

    /// <summary>
    /// Loads the fixed starting state and clears the count and buffer; Final calls it, so an
    /// instance can start again after producing a digest.
    /// </summary>
    private void Reset()
    {
        _checksumTable[0] = 0x67452301;
        _checksumTable[1] = 0xefcdab89;
        _checksumTable[2] = 0x98badcfe;
        _checksumTable[3] = 0x10325476;

        _totalBytesRead = 0;
        for (var i = 0; i < 64; i++)
            _inputBuffer[i] = 0;
    }

    #region Core implementation

    /// <summary>
    /// Transforms as soon as a byte lands in slot 63, so a full block never waits in the buffer
    /// between calls.
    /// </summary>
    private void Update(byte input)
    {
        var index = (int)(_totalBytesRead % 64);
        _totalBytesRead++;

        _inputBuffer[index] = input;
        if (index == 63)
            Transform(ref _inputBuffer, 0);
    }

    /// <summary>
    /// Appends numberOfbytesRead bytes taken from offset numberOfBlocks. Example: with 10 bytes
    /// buffered and 100 new, 54 complete the block, which is then transformed, and the remaining 46
    /// are copied to the start of the buffer, so the total becomes 110 and 110 % 64 = 46.
    /// </summary>
    private void Update(byte[] input, int numberOfBlocks, int numberOfbytesRead)
    {
        // The sum is taken as long so that a large offset plus count cannot wrap past the length
        // check.
        if (numberOfBlocks < 0 || numberOfbytesRead < 0 || (long)numberOfBlocks + numberOfbytesRead > input.Length)
            throw new ArgumentOutOfRangeException();

        var savedLength = (int)(_totalBytesRead % 64);
        _totalBytesRead += numberOfbytesRead;

        var left = 64 - savedLength;
        var scale = 0;

        if (numberOfbytesRead >= left)
        {
            Array.Copy(input, numberOfBlocks + scale, _inputBuffer, savedLength, left);
            Transform(ref _inputBuffer, 0);
            scale = left;

            // Whole 64-byte blocks are transformed straight from input without copying; the
            // condition leaves the loop once fewer than 64 bytes remain.
            for (; scale + 64 - 1 < numberOfbytesRead; scale += 64)
                Transform(ref input, numberOfBlocks + scale);

            savedLength = 0;
        }

        // The tail goes into the buffer at savedLength, which is 0 if a block was just completed.
        if (scale < numberOfbytesRead)
            Array.Copy(input, numberOfBlocks + scale, _inputBuffer, savedLength, numberOfbytesRead - scale);
    }

    private byte[] Final()
    {
        var savedLength = (int)(_totalBytesRead % 64);
        // Padding brings the fill to 56 mod 64, leaving 8 bytes for the length. For example, 10
        // buffered bytes take 46 bytes of padding, giving 64; 60 buffered bytes take 60, giving
        // 128, so two blocks are processed.
        var paddingBlockLength = savedLength < 56 ? 56 - savedLength : 120 - savedLength;
        var field = new byte[paddingBlockLength + 8];
        field[0] = 0x80;

        // Pad the input to a multiple of 512 bits then append a 64-bit
        // length and process the last block(s)
        for (var index = 0; index < 8; index++)
            field[paddingBlockLength + index] = (byte)((_totalBytesRead * 8L) >> (8 * index));

        // The bit length was captured above from the count before this Update added the padding to
        // it.
        Update(field, 0, field.Length);

        var digest = new byte[16];
        // State words are emitted little-endian, word 0 first.
        for (var j = 0; j < 4; ++j)
            for (var index = 0; index < 4; index++)
                digest[(j * 4) + index] = (byte)(_checksumTable[j] >> (8 * index));

        Reset();

        return digest;
    }
    #endregion

    #region ComputeHash

    public byte[] ComputeHashOfString(string input)
    {
        var inputBytes = Encoding.UTF8.GetBytes(input);
        var instance = new DigestComputer();
        instance.Update(inputBytes, 0, inputBytes.Length);
        return instance.Final();
    }

    public byte[] ComputeHash(byte[] buffer)
    {
        var instance = new DigestComputer();
        instance.Update(buffer, 0, buffer.Length);
        return instance.Final();
    }

    public string ComputeHexOfBytes(byte[] buffer)
    {
        var hash = ComputeHash(buffer);
        return ByteToString(hash, hash.Length);
    }

    public byte[] ComputeHashOfByte(byte buffer)
    {
        var instance = new DigestComputer();
        instance.Update(buffer);
        return instance.Final();
    }

    public string ComputeHexOfByte(byte buffer)
    {
        var hash = ComputeHashOfByte(buffer);
        return ByteToString(hash, hash.Length);
    }

    public string ComputeHexOfString(string input)
    {
        var hash = ComputeHashOfString(input);
        return ByteToString(hash, hash.Length);
    }

    /// <summary>
    /// BitConverter yields forms like "0A-1B"; dropping the dashes leaves uppercase hex, 32
    /// characters for 16 bytes. length only sizes the builder.
    /// </summary>
    private static string ByteToString(byte[] hash, int length)
    {
        var value = BitConverter.ToString(hash);
        var sb = new StringBuilder((length - 2) / 2);
        for (var index = 0; index < value.Length; index++)
            if (value[index] != '-')
                sb.Append(value[index]);
        return sb.ToString();
    }
    #endregion

    #region Transform

    /// <summary>
    /// Reads 64 bytes from sblock onward, so the caller must guarantee that sblock + 64 &lt;=
    /// input.Length.
    /// </summary>
    private void Transform(ref byte[] input, int sblock)
    {
        for (var index = 0; index < 16; index++)
        {
            _inputBufferTable[index] = input[sblock++] & 0xFFu |
                                       ((input[sblock++] & 0xFFu) << 8) |
                                       ((input[sblock++] & 0xFFu) << 16) |
                                       ((input[sblock++] & 0xFFu) << 24);
        }

        // The block is mixed into working copies and added back to the state at the end.
        var x = _checksumTable[0];
        var y = _checksumTable[1];
        var z = _checksumTable[2];
        var w = _checksumTable[3];

        // Rotation amounts for each round, cycled in groups of four steps.
        const uint S11 = 3;
        const uint S12 = 7;
        const uint S13 = 11;
        const uint S14 = 19;

        const uint S21 = 3;
        const uint S22 = 5;
        const uint S23 = 9;
        const uint S24 = 13;

        const uint S31 = 3;
        const uint S32 = 9;
        const uint S33 = 11;
        const uint S34 = 15;

        // round 1
        x = RoundOne(x, y, z, w, _inputBufferTable[0], S11);
        // Each step updates one word, with the roles rotating x, w, z, y.
        w = RoundOne(w, x, y, z, _inputBufferTable[1], S12);
        z = RoundOne(z, w, x, y, _inputBufferTable[2], S13);
        y = RoundOne(y, z, w, x, _inputBufferTable[3], S14);
        x = RoundOne(x, y, z, w, _inputBufferTable[4], S11);
        w = RoundOne(w, x, y, z, _inputBufferTable[5], S12);
        z = RoundOne(z, w, x, y, _inputBufferTable[6], S13);
        y = RoundOne(y, z, w, x, _inputBufferTable[7], S14);
        x = RoundOne(x, y, z, w, _inputBufferTable[8], S11);
        w = RoundOne(w, x, y, z, _inputBufferTable[9], S12);
        z = RoundOne(z, w, x, y, _inputBufferTable[10], S13);
        y = RoundOne(y, z, w, x, _inputBufferTable[11], S14);
        x = RoundOne(x, y, z, w, _inputBufferTable[12], S11);
        w = RoundOne(w, x, y, z, _inputBufferTable[13], S12);
        z = RoundOne(z, w, x, y, _inputBufferTable[14], S13);
        y = RoundOne(y, z, w, x, _inputBufferTable[15], S14);

        // round 2
        x = RoundTwo(x, y, z, w, _inputBufferTable[0], S21);
        // Round two reads the block words in column order 0, 4, 8, 12, 1, 5 and so on.
        w = RoundTwo(w, x, y, z, _inputBufferTable[4], S22);
        z = RoundTwo(z, w, x, y, _inputBufferTable[8], S23);
        y = RoundTwo(y, z, w, x, _inputBufferTable[12], S24);
        x = RoundTwo(x, y, z, w, _inputBufferTable[1], S21);
        w = RoundTwo(w, x, y, z, _inputBufferTable[5], S22);
        z = RoundTwo(z, w, x, y, _inputBufferTable[9], S23);
        y = RoundTwo(y, z, w, x, _inputBufferTable[13], S24);
        x = RoundTwo(x, y, z, w, _inputBufferTable[2], S21);
        w = RoundTwo(w, x, y, z, _inputBufferTable[6], S22);
        z = RoundTwo(z, w, x, y, _inputBufferTable[10], S23);
        y = RoundTwo(y, z, w, x, _inputBufferTable[14], S24);
        x = RoundTwo(x, y, z, w, _inputBufferTable[3], S21);
        w = RoundTwo(w, x, y, z, _inputBufferTable[7], S22);
        z = RoundTwo(z, w, x, y, _inputBufferTable[11], S23);
        y = RoundTwo(y, z, w, x, _inputBufferTable[15], S24);

        // round 3
        x = RoundThree(x, y, z, w, _inputBufferTable[0], S31);
        // Round three reads the words in order 0, 8, 4, 12, 2, 10 and so on.
        w = RoundThree(w, x, y, z, _inputBufferTable[8], S32);
        z = RoundThree(z, w, x, y, _inputBufferTable[4], S33);
        y = RoundThree(y, z, w, x, _inputBufferTable[12], S34);
        x = RoundThree(x, y, z, w, _inputBufferTable[2], S31);
        w = RoundThree(w, x, y, z, _inputBufferTable[10], S32);
        z = RoundThree(z, w, x, y, _inputBufferTable[6], S33);
        y = RoundThree(y, z, w, x, _inputBufferTable[14], S34);
        x = RoundThree(x, y, z, w, _inputBufferTable[1], S31);
        w = RoundThree(w, x, y, z, _inputBufferTable[9], S32);
        z = RoundThree(z, w, x, y, _inputBufferTable[5], S33);
        y = RoundThree(y, z, w, x, _inputBufferTable[13], S34);
        x = RoundThree(x, y, z, w, _inputBufferTable[3], S31);
        w = RoundThree(w, x, y, z, _inputBufferTable[11], S32);
        z = RoundThree(z, w, x, y, _inputBufferTable[7], S33);
        y = RoundThree(y, z, w, x, _inputBufferTable[15], S34);

        // The block's result is added to the state, not put in its place, so every earlier block
        // still affects the digest.
        _checksumTable[0] += x;
        _checksumTable[1] += y;
        _checksumTable[2] += z;
        _checksumTable[3] += w;
    }

    /// <summary>
    /// For each bit, takes z where y is 1 and w where y is 0, adds x and data, then rotates left by
    /// s.
    /// </summary>
    private uint RoundOne(uint x, uint y, uint z, uint w, uint data, uint s)
    {
        var tmp = x + ((y & z) | (~y & w)) + data;

        return (tmp << (int)s) | (tmp >> (32 - (int)s));
    }

    /// <summary>
    /// Takes the bitwise majority of y, z and w, adds x, data and a fixed constant, then rotates
    /// left.
    /// </summary>
    private uint RoundTwo(uint x, uint y, uint z, uint w, uint data, uint s)
    {
        var tmp = x + ((y & (z | w)) | (z & w)) + data + 1518500249;

        return (tmp << (int)s) | (tmp >> (32 - (int)s));
    }

    /// <summary>
    /// Takes the bitwise XOR of y, z and w, adds x, data and a fixed constant, then rotates left.
    /// </summary>
    private uint RoundThree(uint x, uint y, uint z, uint w, uint data, uint s)
    {
        var tmp = x + (y ^ z ^ w) + data + 1859775393;

        return (tmp << (int)s) | (tmp >> (32 - (int)s));
    }

    #endregion
}
