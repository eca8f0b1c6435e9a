using System;
using System.Runtime.InteropServices;

internal static partial class ConnectionHeaderSerializer
{
    /// <summary>
    /// Reads the header from the start of the buffer.
    /// </summary>
    public static SessionHeader Parse(byte[] buffer)
	{
		return Parse(buffer, 0);
	}
	
    /// <summary>
    /// The buffer needs at least 40 bytes from the offset: version, mode, then two 16-byte blocks.
    /// Integers use the machine's byte order. The timestamp is not read.
    /// </summary>
    public static SessionHeader Parse(byte[] buffer, int offset)
	{
        var header = new SessionHeader {
            firstBlock = new byte[16],
            secondBlock = new byte[16]
        };

        int index = 0;

        byte[] field = new byte[4];

        System.Buffer.BlockCopy(buffer, index + offset, field, 0, 4);
        // Example: at offset 10, version comes from bytes 10-13, mode from 14-17, firstBlock from
        // 18-33 and secondBlock from 34-49.
        header.version = System.BitConverter.ToInt32(field, 0);

        index += 4;

        System.Buffer.BlockCopy(buffer, index + offset, field, 0, 4);
        header.mode = (PacketType) System.BitConverter.ToInt32(field, 0);

        index += 4;

        System.Buffer.BlockCopy(buffer, index + offset, header.firstBlock, 0, 16);

        index += 16;

        System.Buffer.BlockCopy(buffer, index + offset, header.secondBlock, 0, 16);

        return header;
    }

	/// <summary>
	/// Always returns a 40-byte array; a null block leaves its 16 bytes as zero. The timestamp is
	/// not written.
	/// </summary>
	public static byte[] Serialize(SessionHeader header)
	{
		var buffer = new byte[40];

		byte[] versionBytes = System.BitConverter.GetBytes(header.version);
		byte[] modeBytes = System.BitConverter.GetBytes((int) header.mode);
		
		System.Buffer.BlockCopy(versionBytes, 0, buffer, 0, 4);
		System.Buffer.BlockCopy(modeBytes, 0, buffer, 4, 4);
		
		// The block must hold at least 16 bytes, or BlockCopy throws.
		if (header.firstBlock != null)
			System.Buffer.BlockCopy(header.firstBlock, 0, buffer, 8, 16);


		if (header.secondBlock != null)
			System.Buffer.BlockCopy(header.secondBlock, 0, buffer, 24, 16);

		return buffer;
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
        internal SessionHeader(byte[] buffer, int offset) {
            firstBlock = new byte[16];
            secondBlock = new byte[16];
			
            int position = offset;
			
            byte[] field = new byte[4];

            System.Buffer.BlockCopy(buffer, position, field, 0, 4);
            version = System.BitConverter.ToInt32(field, 0);

            position += 4;

            System.Buffer.BlockCopy(buffer, position, field, 0, 4);
            mode = (PacketType)System.BitConverter.ToInt32(field, 0);

            position += 4;

            System.Buffer.BlockCopy(buffer, position, firstBlock, 0, 16);

            position += 16;

            System.Buffer.BlockCopy(buffer, position, secondBlock, 0, 16);
        }


        // writes the header into the buffer at the given offset
        internal void WriteTo(byte[] buffer, int offset)
		{
            // Writes the same 40-byte layout as Serialize at the given offset; the buffer needs 40
            // bytes from there.
            int position = offset;
			
            byte[] versionBytes = System.BitConverter.GetBytes(version);
            byte[] modeBytes = System.BitConverter.GetBytes((int)mode);

            System.Buffer.BlockCopy(versionBytes, 0, buffer, position, 4);

            position += 4;

            System.Buffer.BlockCopy(modeBytes, 0, buffer, position, 4);
            position += 4;

            if (firstBlock != null)
                System.Buffer.BlockCopy(firstBlock, 0, buffer, position, 16);

            // The offset moves count even when firstBlock is null, so secondBlock always lands at
            // offset+24.
            position += 16;

            if (secondBlock != null)
                System.Buffer.BlockCopy(secondBlock, 0, buffer, position, 16);
        }

    }

    #endregion
}
