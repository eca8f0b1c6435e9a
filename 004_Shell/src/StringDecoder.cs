internal static partial class StringDecoder
{
    /// <summary>
    /// Key used for every entry when the resource header gives a nonzero shared length; otherwise
    /// each entry supplies its own key.
    /// </summary>
    private static byte[] sharedKey;
    private static StringDecoder.ResourceOptions options;
    private static int pendingSeed;
    private static int decoderState;
    private static StringDecoder.ResourceReader reader;
    /// <summary>
    /// Per-entry key length read from the header; the value -1 means each entry stores its own
    /// length before its key.
    /// </summary>
    private static short keyLength;
    /// <summary>
    /// Seed derived once during initialisation; it positions entries in the stream and masks
    /// per-entry keys and length words.
    /// </summary>
    private static int seed;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Results keyed by id, read without a lock by GetString and written by Decode.
    /// </summary>
    private static System.Collections.Concurrent.ConcurrentDictionary<int, string> cache;

    /// <summary>
    /// Runs before any lookup. It creates the cache, adds to pendingSeed (which the first Decode
    /// consumes and zeroes) and sets the Encrypted option that the first Decode tests when it sets
    /// decoderState.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static StringDecoder()
    {
        int baseValue = 547579871;
        int offset = -1166162957 - baseValue;
        cache = new System.Collections.Concurrent.ConcurrentDictionary<int, string>();
        pendingSeed += ~-(-~~-~-~-~(-452171774 + baseValue ^ offset));
        options |= StringDecoder.ResourceOptions.Encrypted;
    }

    /// <summary>
    /// A cache hit returns without locking; a miss decodes the entry and stores it unless the
    /// entry's flags exclude it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        if (cache.TryGetValue(id, out string value))
        {
            return value;
        }
        return Decode(id, true);
    }

    /// <summary>
    /// Reads entry id from an embedded resource and turns it into a string. Stream access runs
    /// under a lock on the cache, while descrambling, decompression and text conversion run outside
    /// it on local copies. The loop repeats only when an entry redirects to another id.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string Decode(int id, bool store)
    {
        int seedA = -1683827945;
        int seedB = -1085826518 ^ seedA;
        bool checkCache = false;
        while (true)
        {
            // Skipped on the first pass because GetString has just missed; on a redirected pass
            // the new id may already be cached.
            if (checkCache && cache.TryGetValue(id, out string cached))
            {
                return cached;
            }
            checkCache = true;

            int flags, header, expected, marker, length;
            byte[] data, key, tokenKey;
            lock (cache)
            {
                int currentSeed;
                // On the first call only, this opens the resource, reads its key header, fetches
                // the assembly's public key token and derives the seed.
                if (reader == null)
                {
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    decoderState |= -1063211306 - seedA - seedB;
                    System.Text.StringBuilder resourceName = new System.Text.StringBuilder();
                    int chunk = (-1997985265 ^ seedA) + seedB;
                    // The bytes of each integer are appended in a fixed, shuffled order to build
                    // the resource name.
                    resourceName.Append((char)(byte)(chunk >> 24)).Append((char)(byte)(chunk >> 16)).Append((char)(byte)chunk).Append((char)(byte)(chunk >> 8));
                    chunk = 867856792 - seedA - seedB;
                    resourceName.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 24));
                    chunk = seedA ^ -2027095224 ^ seedB;
                    resourceName.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 24));
                    chunk = -1992104569 + seedA - seedB;
                    resourceName.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 8));
                    reader = new StringDecoder.ResourceReader(assembly.GetManifestResourceStream(resourceName.ToString()));
                    // A nonzero shared length means one key follows in the header; zero means a
                    // second 16-bit value follows that gives the per-entry key length.
                    short sharedLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-(-~~(1085809458 ^ seedA ^ seedB))));
                    if (sharedLength != 0)
                    {
                        sharedKey = reader.ReadBytes(sharedLength);
                    }
                    else
                    {
                        keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(1992100928 - seedA + seedB))));
                    }
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(assembly));
                    // pendingSeed is consumed once and reset, so the static constructor's
                    // contribution counts only toward this derivation.
                    currentSeed = pendingSeed;
                    pendingSeed = 0;
                    currentSeed ^= seedA ^ -2141504743 ^ seedB;
                    currentSeed ^= seedA + -1060784248 - seedB;
                    int hash = (seedA ^ 747537115) + seedB ^ currentSeed;
                    int drift = seedA + -1992133071 ^ seedB;
                    Sequences.XorSequence sequence = new Sequences.XorSequence(1992133080 - seedA + seedB);
                    sequence.Key = hash;
                    IEnumeratorSource<int> enumerator = ((IEnumerableSource<int>)sequence).GetEnumerator();
                    try
                    {
                        // Folds every value the sequence produces into hash and updates drift at
                        // each step; hash is then scaled and reduced into the final seed.
                        while (enumerator.IsReady())
                        {
                            int item = enumerator.GetState();
                            hash ^= item - drift;
                            drift -= hash + 3 >> 8;
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Refresh();
                        }
                    }
                    int mixed = hash * (seedA + -1992127879 ^ seedB) % ((-1121041347 ^ seedA) - seedB);
                    currentSeed ^= -~~-(-~-~~(-465253410 - seedA ^ seedB));
                    currentSeed = mixed + currentSeed;
                    seed = currentSeed;
                    decoderState = decoderState & seedA + -1723697768 - seedB ^ (-1085833042 ^ seedA ^ seedB);
                    // The Encrypted bit set by the static constructor decides whether decoderState
                    // keeps its masked value or is overwritten with a fixed one.
                    if (((int)options & -~~-(-~-~~(-1064821691 - seedA - seedB))) == 0)
                    {
                        decoderState = seedA + -1992093840 ^ seedB;
                    }
                }
                else
                {
                    currentSeed = seed;
                }

                // In this state no entry is read, and a fixed three-character string is returned
                // without being cached or interned.
                if (decoderState == (-1085855776 ^ seedA) - seedB)
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)(-1992133042 + seedA ^ seedB);
                    fallback[1] = '0';
                    fallback[2] = (char)(-1064821588 - seedA - seedB);
                    return new string(fallback);
                }

                // The id is mixed with the seed to give the entry's absolute byte offset, so a
                // lookup needs no index table.
                int position = id ^ (472804733 + seedA ^ seedB) ^ currentSeed;
                position ^= (seedA ^ -973204608) - seedB;
                reader.GetStream().Position = position;
                if (sharedKey != null)
                {
                    key = sharedKey;
                }
                else
                {
                    short entryKeyLength;
                    // With keyLength -1, the length is read from the entry and unmasked with the
                    // entry's own position, so equal lengths at different offsets are stored
                    // differently.
                    if (keyLength == -1)
                    {
                        entryKeyLength = (short)(reader.ReadInt16() ^ (1992146548 - seedA ^ seedB) ^ position);
                    }
                    else
                    {
                        entryKeyLength = keyLength;
                    }
                    if (entryKeyLength == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(entryKeyLength);
                        // Each key byte is XORed with one byte of seed, cycling from the lowest
                        // byte to the highest: i = 0 uses bits 0-7, and i = 5 uses bits 8-15.
                        for (int i = 0; i != key.Length; i++)
                        {
                            key[i] ^= (byte)(seed >> ((i & 3) << 3));
                        }
                    }
                }

                // The length word also carries the entry's flag bits, and one exact value marks a
                // redirect instead of a length.
                length = reader.ReadInt32() ^ position ^ -~-~-~~-~((-1412567851 ^ seedA) - seedB) ^ currentSeed;
                if (length == 1992133080 - seedA + seedB)
                {
                    byte[] redirect = reader.ReadBytes(4);
                    id = 888171818 + seedA ^ seedB ^ currentSeed;
                    // The four redirect bytes form a new id, most significant first in the order
                    // 1, 3, 0, 2. It is XORed with the negated mask, and the loop restarts with
                    // it.
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    continue;
                }

                // The header, flags and data are copied to locals so the remaining work can run
                // after the lock is released.
                header = decoderState;
                expected = 1993740896 - seedA + seedB;
                flags = length;
                marker = header - 12;
                length &= seedA + -1887968341 ^ seedB;
                data = reader.ReadBytes(length);
                tokenKey = publicKeyToken;
            }

            // These three flag bits select single-byte text, compressed data and exclusion from
            // the cache.
            bool isAnsi = (flags & (1061657130 ^ seedA) - seedB) != 0;
            bool isCompressed = (flags & seedA + 1601692588 + seedB) != 0;
            bool skipCache = (flags & (-12084694 ^ seedA ^ seedB)) != 0;

            byte salt = key[1];
            int count = data.Length;
            byte previous = (byte)(11 + count ^ salt + 7);
            // The register starts from key bytes 0 and 2 plus the initial previous value, which
            // depends on the data length and key byte 1.
            uint register = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
            ushort pad = 0;
            for (int i = 0; i < count; i++)
            {
                // The register advances on each even index, and its upper 16 bits supply two pad
                // bytes: the low byte for the even index and the high byte for the following odd
                // one.
                if ((i & 1) == 0)
                {
                    register = register * (uint)(1992347095 - seedA + seedB) + (uint)(-1084160791 ^ seedA ^ seedB);
                    pad = (ushort)(register >> 16);
                }
                byte padByte = (byte)pad;
                pad >>= 8;
                byte current = data[i];
                // Each output byte mixes the salt, the stored byte, the previous stored byte and
                // the pad byte, so changing one stored byte also changes the next output byte.
                data[i] = (byte)(salt ^ current ^ 3 + previous ^ padByte);
                previous = current;
            }

            // When header equals expected, this step runs only if a public key token exists; when
            // they differ, it runs only if there is no token.
            if (tokenKey != null != !(header == expected))
            {
                for (int i = 0; i < length; i++)
                {
                    // The eight token bytes are used in turn, each rotated left by three bits; for
                    // example, 0x81 becomes 0x0C.
                    byte tokenByte = tokenKey[7 & i];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }

            int size;
            byte[] plain;
            if (!isCompressed)
            {
                size = length;
                plain = data;
            }
            else
            {
                // The first four bytes hold the unpacked size in the order 1, 0, 3, 2, from most
                // to least significant. Bytes 00 00 0A 00 give a size of 10, and the packed data
                // starts at offset 4.
                size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[size];
                Decompress(data, 4, plain);
            }

            string result;
            // Single-byte text maps each byte to one char; otherwise bytes are read as
            // little-endian UTF-16 pairs, giving size / 2 chars.
            if (isAnsi && marker == expected - 12)
            {
                char[] chars = new char[size];
                for (int i = 0; i < size; i++)
                {
                    chars[i] = (char)plain[i];
                }
                result = new string(chars);
            }
            else
            {
                char[] chars = new char[size / 2];
                int j = 0;
                for (int i = 0; i < size; i += 2)
                {
                    chars[j++] = (char)(plain[i] | plain[1 + i] << 8);
                }
                result = new string(chars);
            }

            // When marker does not land on the value derived from expected, the decoded text is
            // discarded and replaced by a number formatted with a one-character format string.
            marker += 1992133209 - seedA + seedB + (marker & 3) << 5;
            if (marker != expected - 12 + (-1992132955 + seedA - seedB + (expected - 12 & 3) << 5))
            {
                int number = id + length ^ 1993069650 - seedA + seedB ^ marker & (seedA + -1992132327 ^ seedB);
                System.Text.StringBuilder format = new System.Text.StringBuilder();
                int formatChar = 1992133170 - seedA + seedB;
                format.Append((char)(byte)formatChar);
                result = number.ToString(format.ToString());
            }

            // The string is interned and cached under the current id; after a redirect, that is
            // the target id rather than the one the caller passed.
            if (!skipCache & store)
            {
                result = string.Intern(result);
                cache[id] = result;
                // Once the cache holds a fixed number of entries, the stream is closed and the
                // keys are dropped; a later miss finds reader null and runs initialisation again.
                if (cache.Count == (-1085825973 ^ seedA ^ seedB))
                {
                    lock (cache)
                    {
                        if (reader != null)
                        {
                            reader.Release();
                            reader = null;
                            sharedKey = null;
                            publicKeyToken = null;
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// If GetName throws, the name is parsed from the assembly's full name instead.
    /// </summary>
    private static System.Reflection.AssemblyName GetAssemblyName(System.Reflection.Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new System.Reflection.AssemblyName(assembly.FullName);
        }
    }

    /// <summary>
    /// An empty token becomes null, so an assembly with an empty token and one with none are
    /// treated the same by the token XOR step.
    /// </summary>
    private static byte[] GetPublicKeyToken(System.Reflection.AssemblyName name)
    {
        byte[] token = name.GetPublicKeyToken();
        if (token != null)
        {
            if (token.Length == 0)
            {
                token = null;
            }
        }
        return token;
    }

    /// <summary>
    /// Unpacks a byte-oriented LZ stream into target until target is full. A flag byte precedes
    /// each group of eight items and is read lowest bit first. A clear bit copies one literal byte,
    /// and a set bit reads a two-byte back-reference.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int written = 0;
        int mask = 128;
        int flagByte = 0;
        int total = target.Length;
        while (written < total)
        {
            if ((mask = mask << 1) == 256)
            {
                mask = 1;
                flagByte = source[offset++];
            }
            if ((flagByte & mask) != 0)
            {
                // The top six bits of the first byte give a length of 3 to 66, and the low ten
                // bits of the pair give a distance of up to 1023; for example, bytes 0x14 0x05
                // copy 8 bytes from 5 back.
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                // A distance reaching before the start of the output ends decoding early and
                // leaves the rest of target zero.
                if (from < 0)
                {
                    return;
                }
                // Bytes are copied one at a time, so a distance shorter than the length repeats
                // recent output; the copy stops when target is full.
                while (--count >= 0 && written < total)
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[offset++];
            }
        }
    }

    /// <summary>
    /// Wraps the resource stream with little-endian integer reads and a byte reader that tolerates
    /// a short read.
    /// </summary>
    private sealed class ResourceReader
    {
        private System.IO.Stream stream;
        private byte[] buffer;

        public ResourceReader(System.IO.Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public System.IO.Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new System.IO.EndOfStreamException();
        }

        /// <summary>
        /// Loops until count bytes are in the buffer, because Read may return fewer bytes than
        /// asked; reaching the end of the stream throws EndOfStreamException. Callers here pass 2
        /// or 4, which fits the four-byte buffer.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                offset += read;
            }
            while (offset < count);
        }

        public void Release()
        {
            System.IO.Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, reaching the end of the stream is not an error here: the result is trimmed
        /// to the bytes actually read. A negative count throws.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int offset = 0;
            do
            {
                int read = stream.Read(result, offset, count);
                if (read == 0)
                {
                    break;
                }
                offset += read;
                count -= read;
            }
            while (count > 0);
            if (offset != result.Length)
            {
                byte[] shortened = new byte[offset];
                System.Buffer.BlockCopy(result, 0, shortened, 0, offset);
                result = shortened;
            }
            return result;
        }
    }
}
