/*
 * Wraps the exported functions of the native TLS library Tools0.dll so managed code can drive a
 * TLS stream through an opaque handle. The caller creates a stream, runs the handshake through the
 * start and continue calls, and closes the stream when done. Plaintext goes in through WriteData,
 * and the bytes to send come back from GetEncryptedData. Bytes passed to FlushRead go in the same
 * way, and their output comes back from GetDecryptedData. Certificate setup (trust store,
 * generated or stored server certificate) is done through separate static calls that take no
 * stream handle. Input is copied into short-lived unmanaged buffers, output is copied into managed
 * arrays, and native int statuses are cast to ConnectionError.
 */
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using Serilog;

internal partial struct SslNativeBridge
{
    /// <summary>
    /// Passes the path to native code as an ANSI string; the native status is not returned to the
    /// caller.
    /// </summary>
    public static void SetTrustStore(string trustStorePath)
    {
        int result = NativeMethods.SSLStreamSetTrustStore(trustStorePath);
    }

    /// <summary>
    /// Asks native code for a PKCS#12 server certificate for commonName and the given kind, and
    /// returns null after logging if the native status is non-zero.
    /// </summary>
    public static X509Certificate2? GenerateServerCertificate(string commonName, CertificateKind kind)
    {
        int result = NativeMethods.SSLStreamGenerateTLSServerCertificate(commonName, (int)kind, out nint pointer, out int length);
        if (result != 0)
        {
            Log.Logger.Error($"SERVER certificate generation failed with error: {result}");
            return null;
        }
        // The native buffer is copied into a managed array and released with FreeHGlobal right
        // away, so the pointer must not be touched after this block.
        var data = new byte[length];
        Marshal.Copy(pointer, data, 0, length);
        Marshal.FreeHGlobal(pointer);
        // Exportable keeps the private key exportable, which SetServerCertificate needs when it
        // exports the certificate back to PFX bytes.
        var flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet;
        return X509CertificateLoader.LoadPkcs12(data, null, flags);
    }

    /// <summary>
    /// Hands the certificate, private key included, to native code as PFX bytes.
    /// </summary>
    public static void SetServerCertificate(X509Certificate2 certificate)
    {
        var data = certificate.Export(X509ContentType.Pfx, string.Empty);
        NativeMethods.SSLStreamSetTLSServerCertificate(data, data.Length);
    }

    /// <summary>
    /// Native code both creates the certificate and saves it under storeName and certificateName;
    /// commonName is marshalled as UTF-8 and the two names as ANSI.
    /// </summary>
    public static bool GenerateAndStoreCertificate(string storeName, string certificateName, string commonName)
    {
        int error = NativeMethods.SSLStreamGenerateAndStoreTLSServerCertificate(storeName, certificateName, commonName);
        if (error != 0)
        {
            Log.Logger.Error($"SERVER certificate generation failed with error: {error}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Selects a certificate saved earlier, for example by GenerateAndStoreCertificate, by the same
    /// store and certificate names; no status comes back.
    /// </summary>
    public static void SetStoredCertificate(string storeName, string certificateName)
    {
        NativeMethods.SSLStreamSetStoredTLSServerCertificate(storeName, certificateName);
    }

    /// <summary>
    /// The returned handle is what every stream method here expects, and CloseStream is the call
    /// that ends its use.
    /// </summary>
    public static nint CreateStream(bool isServer)
    {
        return NativeMethods.SSLStreamCreate(isServer);
    }

    public static ConnectionError CloseStream(nint stream)
    {
        return (ConnectionError)NativeMethods.SSLStreamClose(stream);
    }

    /// <summary>
    /// serverName is marshalled as an ANSI string.
    /// </summary>
    public static ConnectionError StartHandshake(nint stream, string serverName)
    {
        return (ConnectionError)NativeMethods.SSLStreamStartHandshake(stream, serverName);
    }

    public static ConnectionError ContinueHandshake(nint stream)
    {
        return (ConnectionError)NativeMethods.SSLStreamContinueHandshake(stream);
    }

    public static ConnectionError ContinueServerHandshake(nint stream)
    {
        return (ConnectionError)NativeMethods.SSLStreamContinueServerHandshake(stream);
    }

    /// <summary>
    /// Reads a native NativeHandshakeResult from the returned pointer and moves each field into
    /// ErrorDetails. The mapping is by setter, not by name: Protocol goes to status, Issuer to
    /// detail, KeySize to code, CipherName to source, HashName to reason, KeyExchange to host,
    /// Subject to target and Thumbprint to extra.
    /// </summary>
    public static SecureSocketChannel.ErrorDetails GetHandshakeResult(nint stream)
    {
        var native = (NativeMethods.NativeHandshakeResult)Marshal.PtrToStructure(NativeMethods.SSLStreamGetHandshakeResult(stream), typeof(NativeMethods.NativeHandshakeResult))!;
        var result = new SecureSocketChannel.ErrorDetails();
        result.SetStatus((ConnectionError)native.Protocol);
        result.SetMessage(native.Message);
        result.SetDetail(native.Issuer);
        result.SetCode(native.KeySize);
        result.SetSource(native.CipherName);
        result.SetReason(native.HashName);
        result.SetHost(native.KeyExchange);
        result.SetTarget(native.Subject);
        result.SetExtra(native.Thumbprint);
        return result;
    }

    /// <summary>
    /// Copies only the slice from offset to offset+length into unmanaged memory; with offset 4 and
    /// length 10 that is data[4] through data[13]. The buffer is freed as soon as the native call
    /// returns.
    /// </summary>
    public static ConnectionError WriteData(nint stream, byte[] data, int offset, int length)
    {
        nint buffer = CopyToNative(data, offset, length);
        int result = NativeMethods.SSLStreamWrite(stream, buffer, (uint)length);
        FreeNative(buffer);
        return (ConnectionError)result;
    }

    public static ConnectionError ContinueWrite(nint stream)
    {
        return (ConnectionError)NativeMethods.SSLStreamContinueWrite(stream);
    }

    /// <summary>
    /// The status goes in Handle, and Data stays null when the native size is zero. For example, a
    /// size of 37 yields a 37-byte array.
    /// </summary>
    public static EncryptedPayload GetEncryptedData(nint stream)
    {
        EncryptedPayload payload;
        payload = default(EncryptedPayload);
        nint buffer;
        uint size;
        payload.Handle = (ConnectionError)NativeMethods.SSLStreamGetEncryptedDataToSend(stream, out buffer, out size);
        if (size > 0)
        {
            payload.Data = CopyFromNative(buffer, (int)size);
        }
        return payload;
    }

    /// <summary>
    /// Sends the given slice to native code through a temporary unmanaged buffer, freed once the
    /// call returns, in the same way as WriteData.
    /// </summary>
    public static ConnectionError FlushRead(nint stream, byte[] data, int offset, int length)
    {
        nint buffer = CopyToNative(data, offset, length);
        int result = NativeMethods.SSLStreamFlushRead(stream, buffer, (uint)length);
        FreeNative(buffer);
        return (ConnectionError)result;
    }

    public static EncryptedPayload GetDecryptedData(nint stream)
    {
        var payload = new EncryptedPayload();
        // The native status is stored in Handle so callers can tell a failed read from no data.
        payload.Handle = (ConnectionError)NativeMethods.SSLStreamGetDecryptedData(stream, out nint buffer, out uint size);
        // With a size of zero Data is left null, so callers must check it before use.
        if (size > 0)
        {
            payload.Data = CopyFromNative(buffer, (int)size);
        }
        return payload;
    }

    public static string GetErrorString(nint stream)
    {
        // The native string is read as ANSI; the null-forgiving operator assumes native code
        // returns a valid pointer.
        return Marshal.PtrToStringAnsi(NativeMethods.SSLStreamGetErrorString(stream))!;
    }

    public static X509Certificate2 GetPeerCertificate(nint stream)
    {
        // The peer certificate arrives as text, is converted to ASCII bytes and is then parsed by
        // the X509 loader.
        var certificateText = Marshal.PtrToStringAnsi(NativeMethods.SSLStreamGetPeerCertificate(stream))!;
        return X509CertificateLoader.LoadCertificate(System.Text.Encoding.ASCII.GetBytes(certificateText));
    }

    private static byte[] CopyFromNative(nint source, int length)
    {
        byte[] data = new byte[length];
        Marshal.Copy(source, data, 0, length);
        return data;
    }

    /// <summary>
    /// The caller owns the returned buffer and must release it with FreeNative. Marshal.Copy throws
    /// if offset plus length runs past the end of data.
    /// </summary>
    private static nint CopyToNative(byte[] data, int offset, int length)
    {
        nint buffer = Marshal.AllocHGlobal(length);
        Marshal.Copy(data, offset, buffer, length);
        return buffer;
    }

    private static void FreeNative(nint buffer)
    {
        Marshal.FreeHGlobal(buffer);
    }

    /// <summary>
    /// Output of both GetEncryptedData and GetDecryptedData.
    /// </summary>
    internal struct EncryptedPayload
    {
        /// <summary>
        /// Holds the native status of the call, not a handle.
        /// </summary>
        public ConnectionError Handle;
        public byte[]? Data;
    }

    /// <summary>
    /// All entry points use StdCall. Strings are ANSI unless marked LPUTF8Str, which is used only
    /// for certificate common names.
    /// </summary>
    private struct NativeMethods
    {
        [DllImport("Tools0.dll", EntryPoint = "SSLStreamSetTrustStore", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamSetTrustStore(string trustStorePath);

        /// <summary>
        /// On success the out pointer refers to a buffer of the given length that the managed
        /// caller frees with FreeHGlobal.
        /// </summary>
        [DllImport("Tools0.dll", EntryPoint = "SSLStreamGenerateTLSServerCertificate", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamGenerateTLSServerCertificate([MarshalAs(UnmanagedType.LPUTF8Str)] string commonName, int kind, out nint pointer, out int length);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamSetTLSServerCertificate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void SSLStreamSetTLSServerCertificate(byte[] certificate, int length);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamGenerateAndStoreTLSServerCertificate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamGenerateAndStoreTLSServerCertificate(string storeName, string certificateName, [MarshalAs(UnmanagedType.LPUTF8Str)] string commonName);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamSetStoredTLSServerCertificate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void SSLStreamSetStoredTLSServerCertificate(string storeName, string certificateName);

        /// <summary>
        /// Under default P/Invoke marshalling, isServer crosses as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("Tools0.dll", EntryPoint = "SSLStreamCreate", CallingConvention = CallingConvention.StdCall)]
        public static extern nint SSLStreamCreate(bool isServer);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamClose", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamClose(nint stream);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamStartHandshake", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamStartHandshake(nint stream, string serverName);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamContinueHandshake", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamContinueHandshake(nint stream);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamContinueServerHandshake", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamContinueServerHandshake(nint stream);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamGetHandshakeResult", CallingConvention = CallingConvention.StdCall)]
        public static extern nint SSLStreamGetHandshakeResult(nint stream);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamWrite", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamWrite(nint stream, nint buffer, uint length);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamContinueWrite", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamContinueWrite(nint stream);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamGetEncryptedDataToSend", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamGetEncryptedDataToSend(nint stream, out nint buffer, out uint size);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamFlushRead", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamFlushRead(nint stream, nint buffer, uint length);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamGetDecryptedData", CallingConvention = CallingConvention.StdCall)]
        public static extern int SSLStreamGetDecryptedData(nint stream, out nint buffer, out uint size);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamGetErrorString", CallingConvention = CallingConvention.StdCall)]
        public static extern nint SSLStreamGetErrorString(nint stream);

        [DllImport("Tools0.dll", EntryPoint = "SSLStreamGetPeerCertificate", CallingConvention = CallingConvention.StdCall)]
        public static extern nint SSLStreamGetPeerCertificate(nint stream);

        internal struct NativeBufferInfo
        {
            public nint Pointer;
            public uint Length;
            public int Flags;
        }

        /// <summary>
        /// PtrToStructure reads the fields in this sequential order, so the order and types must
        /// match the native layout; each string field is read from a pointer held in the native
        /// struct.
        /// </summary>
        internal struct NativeHandshakeResult
        {
            public int Protocol;
            public string? Message;
            public string? Issuer;
            public int KeySize;
            public string? CipherName;
            public string? HashName;
            public string? KeyExchange;
            public string? Subject;
            public string? Thumbprint;
        }
    }
}
