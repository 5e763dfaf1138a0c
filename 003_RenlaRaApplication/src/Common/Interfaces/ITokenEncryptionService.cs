namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Encrypts and decrypts secrets persisted to local-only storage.
/// </summary>
public interface ITokenEncryptionService
{
    /// <summary>
    /// Encrypts <paramref name="plainText"/>.
    /// </summary>
    /// <param name="plainText">UTF-8 string to encrypt.</param>
    /// <returns>Cipher text safe to persist.</returns>
    string Encrypt(string plainText);

    /// <summary>
    /// Decrypts a cipher text produced by <see cref="Encrypt"/>.
    /// </summary>
    /// <param name="cipherText">Cipher text from <see cref="Encrypt"/>.</param>
    /// <returns>The original UTF-8 string.</returns>
    string Decrypt(string cipherText);
}
