/*
 * Derives a key as the SHA-256 of the UTF-8 key source followed by the salt bytes, passes the
 * UTF-8 text through a KeyedTransform built from that key and the iv, and returns the output as
 * lowercase hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>1. Salt data 2. Encrypt 3. Convert into a string</summary>
internal sealed class KeyedHasher
{
    private byte[] iv = null;
    private byte[] salt = null;


    public string ComputeKeyedHash(string keySource, string text)
    {

        byte[] textBytes, transformed;
        byte[] keySourceBytes = Encoding.UTF8.GetBytes(keySource);
        byte[] salted = new byte[keySourceBytes.Length + salt.Length];

        keySourceBytes.CopyTo(salted, 0);
        salt.CopyTo(salted, keySourceBytes.Length);

        SHA256 sha = SHA256.Create();
        byte[] key = sha.ComputeHash(salted);
        KeyedTransform transform = new KeyedTransform(key, iv);
        textBytes = Encoding.UTF8.GetBytes(text);
        transformed = transform.Transform(textBytes, 0, textBytes.Length);

        // Two hex digits per byte with the dashes removed, e.g. the bytes 0xAB, 0x01 give "ab01".
        return BitConverter.ToString(transformed).Replace("-", string.Empty).ToLower();
    }
}
