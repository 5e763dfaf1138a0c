using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.DataProtection;
using RenlaRa.Infrastructure.Data.Services.Encryption;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Standalone encryption service for AI API keys stored in the shared settings file.
/// New values are protected with the per-user key ring (random IV, authenticated); values in the
/// old form, AES with a machine-derived key, are still read.
/// </summary>
public class ApiKeyEncryptionService : IApiKeyEncryptionService
{
    private const string EncryptedPrefix = "enc:";
    // Follows "enc:" in values protected with the key ring; the old form's Base64 has no colon.
    private const string ProtectedMarker = "dp:";
    private static readonly IDataProtector Protector =
        PerUserDataProtection.Provider.CreateProtector("RenlaRa:APIKey:v1");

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
            return EncryptedPrefix + ProtectedMarker + Protector.Protect(plainText);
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
            if (base64.StartsWith(ProtectedMarker))
                return Protector.Unprotect(base64[ProtectedMarker.Length..]);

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
