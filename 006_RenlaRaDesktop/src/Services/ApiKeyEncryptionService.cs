using System.Security.Cryptography;
using System.Text;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Standalone encryption service for AI API keys stored in the shared settings file.
/// Uses AES encryption with machine-specific key derivation.
/// </summary>
public class ApiKeyEncryptionService : IApiKeyEncryptionService
{
    private const string EncryptedPrefix = "enc:";

    private readonly byte[] _key;
    private readonly byte[] _iv;

    public ApiKeyEncryptionService()
    {
        var identifier = GetMachineIdentifier();

        using var sha256 = SHA256.Create();
        _key = sha256.ComputeHash(Encoding.UTF8.GetBytes(identifier));
        _iv = new byte[16];
        Array.Copy(_key, 0, _iv, 0, 16);
    }

    private static string GetMachineIdentifier()
    {
        return Environment.MachineName + ":" + Environment.UserDomainName + ":RenlaRa:APIKey:v1";
    }

    public string Encrypt(string plainText)
    {
        if (string.IsNullOrWhiteSpace(plainText))
            return string.Empty;

        if (plainText.StartsWith(EncryptedPrefix))
            return plainText;

        try
        {
            using var aes = Aes.Create();
            aes.Key = _key;
            aes.IV = _iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var encryptor = aes.CreateEncryptor();
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            var encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

            return EncryptedPrefix + Convert.ToBase64String(encryptedBytes);
        }
        catch
        {
            return string.Empty;
        }
    }

    public string Decrypt(string cipherText)
    {
        if (string.IsNullOrWhiteSpace(cipherText))
            return string.Empty;

        if (!cipherText.StartsWith(EncryptedPrefix))
            return cipherText;

        try
        {
            var base64 = cipherText[EncryptedPrefix.Length..];

            using var aes = Aes.Create();
            aes.Key = _key;
            aes.IV = _iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor();
            var encryptedBytes = Convert.FromBase64String(base64);
            var plainBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

            return Encoding.UTF8.GetString(plainBytes);
        }
        catch
        {
            return string.Empty;
        }
    }

    public bool IsEncrypted(string value)
    {
        return !string.IsNullOrWhiteSpace(value) && value.StartsWith(EncryptedPrefix);
    }
}
