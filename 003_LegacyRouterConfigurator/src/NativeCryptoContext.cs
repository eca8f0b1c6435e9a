using System;

using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;

/// <summary>
/// This class holds an unmanaged cipher buffer and provides a method to dispose of it safely
/// </summary>
internal sealed class NativeCryptoContext : IDisposable
{
	/// <summary>
	/// Maintains the memory address of the unmanaged buffer
	/// </summary>
	private IntPtr _buffer;

	/// <summary>
	/// Controls whether or not the buffer has been disposed.
	/// </summary>
	private volatile bool _bufferDisposed = false;

	/// <summary>
	/// Creates a new instance and allocates the unmanaged buffer
	/// </summary>
	public NativeCryptoContext()
	{
		// The native allocator signals failure with a zero pointer. It is checked here so that no
		// other method ever receives a null buffer.
		_buffer = NativeCipherImports.CreateBuffer();
		if (_buffer == IntPtr.Zero)
			throw new cy("Unable to create an unmanaged encryption buffer");
	}

	/// <summary>
	/// The data, offset and length go straight to the native side. This wrapper does no bounds
	/// check and does not check whether the buffer was disposed.
	/// </summary>
	public void Absorb(byte[] Data, int StartPosition, int Length)
	{
		NativeCipherImports.Absorb(_buffer, Data, StartPosition, Length);
	}

	public void Squeeze(byte[] Data, int StartPosition, int Length)
	{
		NativeCipherImports.Squeeze(_buffer, Data, StartPosition, Length);
	}

	public bool ProcessBlock(byte[] EncryptionKey, int EncryptedDataOffset, int EncryptedDataLength, ref byte[] DecryptedData, int DecryptedDataOffset, out int DecryptedDataLength, ref byte[] InitializationVector, int InitializationVectorOffset, int InitializationVectorLength)
	{
		return NativeCipherImports.ProcessBlock(_buffer, EncryptionKey, EncryptedDataOffset, EncryptedDataLength, ref DecryptedData, DecryptedDataOffset, out DecryptedDataLength, ref InitializationVector, InitializationVectorOffset, InitializationVectorLength);
	}

	public bool ProcessFinal(byte[] EncryptionKey, int DecryptedDataOffset, int DecryptedDataLength, ref byte[] EncryptedData, int EncryptedDataOffset, out int EncryptedDataLength, byte[] InitializationVector, int InitializationVectorOffset, int InitializationVectorLength)
	{
		return NativeCipherImports.ProcessFinal(_buffer, EncryptionKey, DecryptedDataOffset, DecryptedDataLength, ref EncryptedData, EncryptedDataOffset, out EncryptedDataLength, InitializationVector, InitializationVectorOffset, InitializationVectorLength);
	}

	/// <summary>
	/// The flag is set before the native free, so a repeated Dispose never frees the same pointer
	/// twice. The disposing argument is not used.
	/// </summary>
	private void DisposeBuffer(bool disposing)
	{
		// Only dispose once!
		if (!this._bufferDisposed)
		{
			this._bufferDisposed = true;

			//Dispose non-managed objects
			if (_buffer != IntPtr.Zero)
            {
                NativeCipherImports.ReleaseBuffer(_buffer);
            }
			
            // The field is zeroed after release so no later path keeps the freed address.
            _buffer = IntPtr.Zero;
		}
	}

	public void Dispose()
	{
		this.DisposeBuffer(true);
		// There is no finalizer in this class, so the buffer is freed only when Dispose is called.
		GC.SuppressFinalize(this);
	}
}

/// <summary>
/// Provides helper methods for key derivation and random data through the native library
/// </summary>
internal struct NativeCrypto
{
	/// <summary>
	/// The array passed in is both the salt input and the derived-key output. The first 32 bytes
	/// are overwritten, and the same array is returned. The array must hold at least 32 bytes.
	/// </summary>
	public static byte[] DeriveKey(string Password, ref byte[] InitializationVector)
	{
		IntPtr m_AllocatedBuffer = CopyToAllocatedBuffer(InitializationVector, 32);//This buffer holds the salt for PBKDF2 and receives the derived key
		// Uses 10000 iterations and a 32-byte key. Changing either value changes every derived
		// key, so data produced with the old key would no longer match.
		NativeImports.MakePbkdf2HmacSha256(Password, 10000, 32, m_AllocatedBuffer);
		CopyFromAllocatedBuffer(m_AllocatedBuffer, ref InitializationVector, 32);
		// The release is skipped if the native call or a copy throws, so unmanaged memory can stay
		// allocated in that case.
		ReleaseAllocatedBuffer(m_AllocatedBuffer);
		return InitializationVector;
	}

	/// <summary>
	/// Only data[Offset .. Offset+Size) is filled. The copy-in step just sizes and seeds the
	/// unmanaged block before the native call overwrites it.
	/// </summary>
	public static void GenerateRandomBytes(ref byte[] data, int Offset, int Size)
	{
		IntPtr m_AllocatedBuffer = CopyToAllocatedBuffer(data, Offset, Size);
		NativeImports.GenerateRandomArray(m_AllocatedBuffer, Size);
		CopyFromAllocatedBuffer(m_AllocatedBuffer, ref data, Offset, Size);
		ReleaseAllocatedBuffer(m_AllocatedBuffer);
	}

	private static void CopyFromAllocatedBuffer(IntPtr pBuffer, ref byte[] data, int Size)
	{
		Marshal.Copy(pBuffer, data, 0, Size);
	}

	private static void CopyFromAllocatedBuffer(IntPtr pBuffer, ref byte[] data, int Offset, int Size)
	{
		Marshal.Copy(pBuffer, data, Offset, Size);
	}

    private static IntPtr CopyToAllocatedBuffer(byte[] bytes, int length)
    {
        IntPtr PointerToBytes = Marshal.AllocHGlobal(length);
        Marshal.Copy(bytes, 0, PointerToBytes, length);
        return PointerToBytes;
    }

    private static IntPtr CopyToAllocatedBuffer(byte[] bytes, int offset, int length)
    {
        IntPtr PointerToBytes = Marshal.AllocHGlobal(length);
        Marshal.Copy(bytes, offset, PointerToBytes, length);
        return PointerToBytes;
    }

    private static void ReleaseAllocatedBuffer(IntPtr buffer)
    {
        Marshal.FreeHGlobal(buffer);
    }

	/// <summary>
	/// Maintains the method signatures for the native methods used for key derivation and random data
	/// </summary>
	private struct NativeImports
	{
		[DllImport("Tools0.dll", EntryPoint = "MakePbkdf2HmacSha256", CallingConvention = CallingConvention.StdCall)]
		public static extern void MakePbkdf2HmacSha256([MarshalAs(UnmanagedType.LPWStr)] string Password, int Iterations, int KeyLengthBytes, IntPtr OutputBuffer);

		[DllImport("Tools0.dll", EntryPoint = "GenerateRandomArray", CallingConvention = CallingConvention.StdCall)]
		public static extern void GenerateRandomArray(IntPtr pData, int Size);
	}
}
