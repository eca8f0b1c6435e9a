using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;

/// <summary>
/// Each frame is laid out as [12-byte nonce][ciphertext][16-byte tag], so output is always 28 bytes
/// longer than the plaintext.
/// </summary>
internal sealed class AesGcmCipher : IKeyTransform, IDisposable
{
    // === 상수 ===
    private const int KeyBytes = 32; // 256‑bit
    private const int NonceBytes = 12; // AES‑GCM 표준
    private const int TagBytes = 16; // 128‑bit

    // GCM은 스레드‑안전하지 않으니 잠금으로 직렬화해 두자
    private readonly AesGcm _encGcm;   // 송신 전용 (AES‑GCM 인스턴스)
    private readonly AesGcm _decGcm;   // 수신 전용 (AES‑GCM 인스턴스)
    private readonly object _encLock = new();   // 송신 잠금
    private readonly object _decLock = new();   // 수신 잠금

    private bool _disposed;

    public AesGcmCipher(byte[] derivedKey)
    {
        if (derivedKey == null || derivedKey.Length != KeyBytes)
            throw new ArgumentException(
                "derivedKey must be 32 bytes (AES‑256).", nameof(derivedKey));

        // AesGcm 인스턴스는 생성 시 Key 고정 → 송/수신마다 별도 인스턴스 사용
        _encGcm = new AesGcm(derivedKey.Clone() as byte[], TagBytes);
        _decGcm = new AesGcm(derivedKey.Clone() as byte[], TagBytes);
    }

    public byte[] Transform(byte[] src, int offset, int length)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(AesGcmCipher));

        lock (_encLock)
        {
            // ① 12바이트 랜덤 논스 생성
            var nonce = new byte[NonceBytes];
            // A fresh random nonce per frame keeps a nonce from repeating under the same key,
            // which GCM depends on.
            RandomNumberGenerator.Fill(nonce);

            // ② 출력 버퍼는  [Nonce][Ciphertext][Tag]
            var cipherLen = length;
            // For example, 100 plaintext bytes give 12 + 100 + 16 = 128 output bytes.
            var output = new byte[NonceBytes + cipherLen + TagBytes];

            // 논스를 맨 앞에 복사
            nonce.AsSpan().CopyTo(output.AsSpan(0, NonceBytes));

            _encGcm.Encrypt(
                nonce,                // 12‑byte nonce
                src.AsSpan(offset, length),  // plaintext
                output.AsSpan(NonceBytes, cipherLen), // ciphertext
                output.AsSpan(NonceBytes + cipherLen, TagBytes) // tag
            );

            return output;
        }
    }

    public byte[] InverseTransform(byte[] src, int offset, int length)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(AesGcmCipher));
        // Anything shorter than 28 bytes cannot hold a nonce and a tag; exactly 28 decrypts to an
        // empty array.
        if (length < NonceBytes + TagBytes)
            throw new ArgumentException(
                $"length must be ≥ {NonceBytes + TagBytes} (Nonce+Tag).", nameof(length));

        lock (_decLock)
        {
            // ① 앞 12바이트 = Nonce, 뒤 16바이트 = Tag
            var cipherLen = length - NonceBytes - TagBytes;
            var plain = new byte[cipherLen];

            // A tag mismatch throws AuthenticationTagMismatchException, so tampered or truncated
            // frames never return plaintext.
            _decGcm.Decrypt(
                src.AsSpan(offset, NonceBytes),                // Nonce
                src.AsSpan(offset + NonceBytes, cipherLen),     // Ciphertext
                src.AsSpan(offset + NonceBytes + cipherLen, TagBytes), // Tag
                plain   // plaintext output
            );

            return plain;
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose 패턴에 따른 실제 해제 동작
    /// </summary>
    /// <param name="disposing">
    ///     true: 송/수신 AesGcm 인스턴스를 해제
    /// </param>
    private void ReleaseResources(bool disposing)
    {
        if (_disposed) return;
        // Set before disposing so a second call returns at once; the locks wait for an in-flight
        // encrypt or decrypt to finish.
        _disposed = true;

        if (disposing)
        {
            // AesGcm은 IDisposable을 구현하므로, 수동 Dispose가 필요
            lock (_encLock)
                _encGcm.Dispose();

            lock (_decLock)
                _decGcm.Dispose();
        }
    }
}
