using System;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Interface for API key encryption service.
/// Single responsibility: Encrypt/decrypt API keys.
/// </summary>
public interface IApiKeyEncryptionService
{
    /// <summary>
    /// Encrypt an API key
    /// </summary>
    /// <param name="plainText">Raw API key to encrypt</param>
    /// <returns>Encrypted string</returns>
    string Encrypt(string plainText);

    /// <summary>
    /// Decrypt an API key
    /// </summary>
    /// <param name="cipherText">Encrypted string</param>
    /// <returns>Original plain text API key</returns>
    string Decrypt(string cipherText);

    /// <summary>
    /// Check if a string appears to be encrypted
    /// </summary>
    bool IsEncrypted(string value);
}
