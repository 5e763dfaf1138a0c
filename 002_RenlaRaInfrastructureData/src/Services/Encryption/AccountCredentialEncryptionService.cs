/*
 * Protects account credentials stored as strings. For non-blank input, Encrypt uses the shared
 * per-user data-protection key ring under its own purpose string and marks the result with the
 * prefix. Decrypt also reads the older unprefixed Base64 AES-CBC form, whose key comes from the
 * machine name and user domain. Blank input maps to an empty string in both directions, and any
 * decryption failure also yields an empty string.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.DataProtection;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Services.Encryption;

public class AccountCredentialEncryptionService : IAccountCredentialEncryptionService
{
    // New credentials are protected with the per-user key ring (random IV, authenticated) and
    // carry this prefix; text without it is in the old machine-derived form and is only read.
    private const string ProtectedPrefix = "dp:";
    private static readonly IDataProtector Protector =
        PerUserDataProtection.Provider.CreateProtector("RenlaRa:AccountCred:v1");

    private readonly byte[] _key;
    private readonly byte[] _iv;

    public AccountCredentialEncryptionService()
    {
        var machineIdentifier = GetMachineIdentifier();

        using (var sha256 = SHA256.Create())
        {
            // SHA-256 gives 32 bytes, so the legacy key is AES-256, and the IV repeats its first
            // 16 bytes. Both change if the machine name or user domain changes, after which old
            // values can no longer be read.
            _key = sha256.ComputeHash(Encoding.UTF8.GetBytes(machineIdentifier));
            _iv = new byte[16];
            Array.Copy(_key, 0, _iv, 0, 16);
        }
    }

    private static string GetMachineIdentifier()
    {
        return Environment.MachineName + ":" +
               Environment.UserDomainName + ":" +
               "RenlaRa:AccountCred:v1";
    }

    public string Encrypt(string plainText)
    {
        if (string.IsNullOrWhiteSpace(plainText))
        {
            return string.Empty;
        }

        return ProtectedPrefix + Protector.Protect(plainText);
    }

    public string Decrypt(string cipherText)
    {
        if (string.IsNullOrWhiteSpace(cipherText))
        {
            return string.Empty;
        }

        try
        {
            if (cipherText.StartsWith(ProtectedPrefix))
            {
                return Protector.Unprotect(cipherText[ProtectedPrefix.Length..]);
            }

            using var aes = Aes.Create();
            aes.Key = _key;
            aes.IV = _iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor();
            var encryptedBytes = Convert.FromBase64String(cipherText);
            var decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

            return Encoding.UTF8.GetString(decryptedBytes);
        }
        catch
        {
            // Callers cannot tell a failed decryption from blank input.
            return string.Empty;
        }
    }
}
