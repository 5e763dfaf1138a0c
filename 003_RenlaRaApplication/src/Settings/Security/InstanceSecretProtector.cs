using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Settings.Security;

/// <summary>
/// AES-256-GCM envelope + Argon2id KDF.
///
/// Ciphertext envelope (base64-encoded with the <c>ienc:</c> prefix):
/// <code>nonce(12) || tag(16) || ciphertext(variable)</code>
///
/// Verifier plaintext is a fixed constant so a wrong-key attempt
/// deterministically fails the GCM tag check rather than
/// producing recognizable garbage. Ciphertexts not carrying the <c>ienc:</c>
/// prefix pass through unchanged — used for backwards-compat with pre-encryption
/// rows that may still be stored in plaintext.
/// </summary>
public sealed class InstanceSecretProtector : IInstanceSecretProtector
{
    /// <summary>
    /// Values without this prefix are returned by Decrypt unchanged.
    /// </summary>
    private const string EncryptedPrefix = "ienc:";
    private const int KeySize   = 32;
    private const int SaltSize  = 16;
    private const int NonceSize = 12;
    private const int TagSize   = 16;
    private static readonly byte[] VerifierPlaintext =
        Encoding.UTF8.GetBytes("RenlaRa.InstanceSecret.verifier.v1");

    public byte[] GenerateSalt()
    {
        var salt = new byte[SaltSize];
        RandomNumberGenerator.Fill(salt);
        return salt;
    }

    /// <summary>
    /// The same passphrase, salt and parameters always give the same 32-byte key, so all three must
    /// be persisted to unlock again.
    /// </summary>
    public byte[] DeriveKey(string passphrase, byte[] salt, Argon2Parameters parameters)
    {
        using var kdf = new Argon2id(Encoding.UTF8.GetBytes(passphrase))
        {
            Salt              = salt,
            MemorySize        = parameters.MemoryKb,
            Iterations        = parameters.Iterations,
            DegreeOfParallelism = parameters.Parallelism,
        };
        return kdf.GetBytes(KeySize);
    }

    public string CreateVerifier(byte[] key) =>
        Encrypt(key, Encoding.UTF8.GetString(VerifierPlaintext));

    /// <summary>
    /// A wrong key, malformed base64 or a bad envelope all return false instead of throwing.
    /// </summary>
    public bool VerifyKey(byte[] key, string verifier)
    {
        try
        {
            var plain = Decrypt(key, verifier);
            return plain == Encoding.UTF8.GetString(VerifierPlaintext);
        }
        catch (Exception ex) when (
            ex is CryptographicException or FormatException or ArgumentException)
        {
            return false;
        }
    }

    public string Encrypt(byte[] key, string plaintext)
    {
        // A fresh random nonce is used for every call; reusing a nonce with the same key under GCM
        // breaks confidentiality.
        Span<byte> nonce = stackalloc byte[NonceSize];
        RandomNumberGenerator.Fill(nonce);
        var plainBytes = Encoding.UTF8.GetBytes(plaintext);
        var cipherBytes = new byte[plainBytes.Length];
        Span<byte> tag = stackalloc byte[TagSize];

        using (var aes = new AesGcm(key, TagSize))
        {
            aes.Encrypt(nonce, plainBytes, cipherBytes, tag);
        }

        // Layout: 12-byte nonce, 16-byte tag, then ciphertext the same length as the UTF-8
        // plaintext. A 5-byte plaintext gives 33 bytes before base64.
        var envelope = new byte[NonceSize + TagSize + cipherBytes.Length];
        Buffer.BlockCopy(nonce.ToArray(), 0, envelope, 0, NonceSize);
        Buffer.BlockCopy(tag.ToArray(), 0, envelope, NonceSize, TagSize);
        Buffer.BlockCopy(cipherBytes, 0, envelope, NonceSize + TagSize, cipherBytes.Length);

        return EncryptedPrefix + Convert.ToBase64String(envelope);
    }

    public string Decrypt(byte[] key, string ciphertext)
    {
        // Unprefixed input is treated as plaintext and returned as it is, even when the key is
        // wrong.
        if (!IsEncrypted(ciphertext))
            return ciphertext;

        var b64 = ciphertext.Substring(EncryptedPrefix.Length);
        var envelope = Convert.FromBase64String(b64);

        // An envelope shorter than 28 bytes makes AsSpan throw ArgumentOutOfRangeException, which
        // VerifyKey catches as an ArgumentException.
        var nonce  = envelope.AsSpan(0, NonceSize);
        var tag    = envelope.AsSpan(NonceSize, TagSize);
        var cipher = envelope.AsSpan(NonceSize + TagSize);
        // GCM's tag binds decryption to this specific ciphertext blob, so
        // cross-blob replay and ciphertext-prefix truncation (which would
        // invalidate the positional split above) both fail closed at the
        // tag check. Callers must persist the full envelope, not just the
        // body — storing nonce and ciphertext separately would be unsafe.
        var plain  = new byte[cipher.Length];

        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(nonce, cipher, tag, plain);
        return Encoding.UTF8.GetString(plain);
    }

    public bool IsEncrypted(string value) =>
        !string.IsNullOrEmpty(value) && value.StartsWith(EncryptedPrefix, StringComparison.Ordinal);
}
