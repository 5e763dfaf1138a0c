namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Encrypts/decrypts account credential values (e.g., API keys) stored in the
/// SQLite database. Platform-specific implementations: Windows DPAPI, macOS Keychain.
/// </summary>
public interface IAccountCredentialEncryptionService
{
    /// <summary>Returns DPAPI/Keychain-encrypted ciphertext as a base64 string.</summary>
    string Encrypt(string plainText);

    /// <summary>Decrypts a base64-encoded string produced by <see cref="Encrypt"/>.</summary>
    string Decrypt(string cipherText);
}
