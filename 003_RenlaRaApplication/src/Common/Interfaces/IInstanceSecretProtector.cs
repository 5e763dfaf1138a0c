namespace RenlaRa.Application.Common.Interfaces;

// Argon2Parameters (with its Default) is declared once, in Argon2Parameters.cs.

/// <summary>
/// Cryptographic primitives for database-instance-level secret protection.
/// Used to AES-GCM-encrypt individual columns of the InstanceSecret table
/// (e.g. blockchain-wallet xpubs) with a key derived from a user-typed
/// passphrase via Argon2id.
///
/// This service is deliberately low-level: it doesn't know about the schema,
/// the database, or persistence.
/// </summary>
public interface IInstanceSecretProtector
{
    /// <summary>
    /// Generates a fresh 16-byte cryptographically-random salt for Argon2id.
    /// Callers MUST persist this any time they call DeriveKey(); without it
    /// the passphrase is unrecoverable.
    /// </summary>
    byte[] GenerateSalt();

    /// <summary>
    /// Derives a 256-bit AES key from a user-typed passphrase using Argon2id.
    /// Memory-hard so GPU brute-force is expensive; parallelism=1 so a single
    /// derivation blocks one core (preventing parallel attempt fan-out).
    /// </summary>
    byte[] DeriveKey(string passphrase, byte[] salt, Argon2Parameters parameters);

    /// <summary>
    /// Creates an opaque AES-GCM ciphertext of a known marker string under
    /// the derived key. Used to verify the passphrase later without storing
    /// the secret data itself: if VerifyKey() can decrypt the verifier back
    /// to the marker, the passphrase was correct.
    /// </summary>
    /// <returns>Base64 string suitable for storage in InstanceSecret.Value.</returns>
    string CreateVerifier(byte[] key);

    /// <summary>
    /// Returns true if the given key correctly decrypts the verifier ciphertext.
    /// Returns false on auth-tag mismatch (wrong passphrase or corrupt data);
    /// also false on any other CryptographicException — never throws.
    /// </summary>
    bool VerifyKey(byte[] key, string verifier);

    /// <summary>
    /// Encrypts a UTF-8 plaintext under the derived key.
    /// Format: Base64(nonce(12) || tag(16) || ciphertext). One encryption
    /// operation per call so the ~1-2 ms AES-GCM cost is negligible.
    /// </summary>
    string Encrypt(byte[] key, string plaintext);

    /// <summary>
    /// Decrypts ciphertext produced by Encrypt(). Throws a
    /// CryptographicException carrying an auth-tag failure if the key is
    /// wrong or the data is corrupt — call VerifyKey() first when you want
    /// to prompt for a passphrase without crashing.
    /// </summary>
    string Decrypt(byte[] key, string ciphertext);

    /// <summary>
    /// Returns true if the value looks like an encrypted blob produced by
    /// this service (Base64-encoded, decodes to ≥ 1 + 12 + 16 bytes).
    /// Pre-existing UNLOCKED rows fail this check — used to detect mixed
    /// state where the passphrase is enabled but stale plaintext remains.
    /// </summary>
    bool IsEncrypted(string value);
}
