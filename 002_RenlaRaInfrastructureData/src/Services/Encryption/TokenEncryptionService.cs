using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.DataProtection;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Services.Encryption;

public class TokenEncryptionService : ITokenEncryptionService
{
    // New tokens are protected with the per-user key ring (random IV, authenticated) and carry
    // this prefix; text without it is in the old machine-derived form and is only read.
    private const string ProtectedPrefix = "dp:";
    private static readonly IDataProtector Protector =
        PerUserDataProtection.Provider.CreateProtector("RenlaRa:BankToken:v1");

    private readonly byte[] _key;
    private readonly byte[] _iv;

    public TokenEncryptionService()
    {
        // The old form's key, derived from the machine identifier + app salt, is kept only to
        // read tokens stored before the key ring
        var machineIdentifier = GetMachineIdentifier();
        
        // Derive a 256-bit key from the machine identifier
        using (var sha256 = SHA256.Create())
        {
            _key = sha256.ComputeHash(Encoding.UTF8.GetBytes(machineIdentifier));
            
            // Use first 16 bytes of key as IV
            _iv = new byte[16];
            Array.Copy(_key, 0, _iv, 0, 16);
        }
    }

    private static string GetMachineIdentifier()
    {
        // Combine multiple machine-specific values for a stable identifier
        return Environment.MachineName + ":" + 
               Environment.UserDomainName + ":" +
               "RenlaRa:BankToken:v1";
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
            // Return empty string on decryption failure rather than throwing
            // This prevents crashes if the key changes or data is corrupt
            return string.Empty;
        }
    }
}
