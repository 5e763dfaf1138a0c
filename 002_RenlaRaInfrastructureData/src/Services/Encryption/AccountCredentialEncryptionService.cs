using System.Security.Cryptography;
using System.Text;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Services.Encryption;

public class AccountCredentialEncryptionService : IAccountCredentialEncryptionService
{
    private readonly byte[] _key;
    private readonly byte[] _iv;

    public AccountCredentialEncryptionService()
    {
        var machineIdentifier = GetMachineIdentifier();

        using (var sha256 = SHA256.Create())
        {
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

        using var aes = Aes.Create();
        aes.Key = _key;
        aes.IV = _iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var encryptor = aes.CreateEncryptor();
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        var encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        return Convert.ToBase64String(encryptedBytes);
    }

    public string Decrypt(string cipherText)
    {
        if (string.IsNullOrWhiteSpace(cipherText))
        {
            return string.Empty;
        }

        try
        {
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
            return string.Empty;
        }
    }
}
