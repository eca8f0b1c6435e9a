using System;
using System.Runtime.InteropServices;

internal static partial class ConnectionHeaderSerializer
{
    /// <summary>
    /// Reads the header from the start of the buffer.
    /// </summary>
    public static SessionHeader Parse(byte[] e)
	{
		byte[] t = e;
		return Parse(t, 0);
	}
	
    /// <summary>
    /// The buffer needs at least 40 bytes from the offset: version, mode, then two 16-byte blocks.
    /// Integers use the machine's byte order. The timestamp is not read.
    /// </summary>
    public static SessionHeader Parse(byte[] e, int t)
	{
        var x = new SessionHeader {
            firstBlock = new byte[16],
            secondBlock = new byte[16]
        };

        int @as = 0;

        byte[] by = new byte[4];

        System.Buffer.BlockCopy(e, @as + t, by, 0, 4);
        // Example: at offset 10, version comes from bytes 10-13, mode from 14-17, firstBlock from
        // 18-33 and secondBlock from 34-49.
        x.version = System.BitConverter.ToInt32(by, 0);

        @as += 4;

        System.Buffer.BlockCopy(e, @as + t, by, 0, 4);
        x.mode = (PacketType) System.BitConverter.ToInt32(by, 0);

        @as += 4;

        System.Buffer.BlockCopy(e, @as + t, x.firstBlock, 0, 16);

        @as += 16;

        System.Buffer.BlockCopy(e, @as + t, x.secondBlock, 0, 16);

        return x;
    }

	/// <summary>
	/// Always returns a 40-byte array; a null block leaves its 16 bytes as zero. The timestamp is
	/// not written.
	/// </summary>
	public static byte[] Serialize(SessionHeader e)
	{
		var t = new byte[40];

		byte[] x = System.BitConverter.GetBytes(e.version);
		byte[] @as = System.BitConverter.GetBytes((int) e.mode);
		
		System.Buffer.BlockCopy(x, 0, t, 0, 4);
		System.Buffer.BlockCopy(@as, 0, t, 4, 4);
		
		// The block must hold at least 16 bytes, or BlockCopy throws.
		if (e.firstBlock != null)
			System.Buffer.BlockCopy(e.firstBlock, 0, t, 8, 16);


		if (e.secondBlock != null)
			System.Buffer.BlockCopy(e.secondBlock, 0, t, 24, 16);

		return t;
	}


    #region inner classes

    /// <summary>
    /// Session header of 40 bytes.
    /// </summary>
    internal sealed partial class SessionHeader
    {
        /// <summary>
        /// Header version.
        /// </summary>
        public int version;

        /// <summary>
        /// Packet type.
        /// </summary>
        public PacketType mode;

        /// <summary>
        /// First 16-byte block.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] firstBlock;

        /// <summary>
        /// Second 16-byte block.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] secondBlock;

        /// <summary>
        /// The timestamp.
        /// </summary>
        public DateTime timestamp;


        // reads the header from the buffer at the given offset
        internal SessionHeader(byte[] e, int t) {
            firstBlock = new byte[16];
            secondBlock = new byte[16];
			
            int x = t;
			
            byte[] @as = new byte[4];

            System.Buffer.BlockCopy(e, x, @as, 0, 4);
            version = System.BitConverter.ToInt32(@as, 0);

            x += 4;

            System.Buffer.BlockCopy(e, x, @as, 0, 4);
            mode = (PacketType)System.BitConverter.ToInt32(@as, 0);

            x += 4;

            System.Buffer.BlockCopy(e, x, firstBlock, 0, 16);

            x += 16;

            System.Buffer.BlockCopy(e, x, secondBlock, 0, 16);
        }


        // writes the header into the buffer at the given offset
        internal void WriteTo(byte[] e, int t)
		{
            // Writes the same 40-byte layout as Serialize at the given offset; the buffer needs 40
            // bytes from there.
            int x = t;
			
            byte[] by = System.BitConverter.GetBytes(version);
            byte[] @do = System.BitConverter.GetBytes((int)mode);

            int @if = 0;
            byte[] @in = e;
            int @is = x;
            int on = 4;

            System.Buffer.BlockCopy(by, @if, @in, @is, on);

            x += 4;

            System.Buffer.BlockCopy(@do, 0, e, x, 4);
            x += 4;

            if (firstBlock != null)
                System.Buffer.BlockCopy(firstBlock, 0, e, x, 16);

            // The offset moves on even when firstBlock is null, so secondBlock always lands at
            // offset+24.
            x += 16;

            if (secondBlock != null)
                System.Buffer.BlockCopy(secondBlock, 0, e, x, 16);
        }

    }

    #endregion
}
