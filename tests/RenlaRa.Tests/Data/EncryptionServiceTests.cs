using System.Security.Cryptography;
using System.Text;
using RenlaRa.Desktop.Services;
using RenlaRa.Infrastructure.Data.Services.Encryption;
using Xunit;

namespace RenlaRa.Tests.Data;

/// <summary>
/// Stored secrets: the same text encrypted twice gives two different values that both read back,
/// and a value written in the old machine-derived form is still read.
/// </summary>
public sealed class EncryptionServiceTests
{
    [Fact]
    public void Bank_token_is_encrypted_afresh_each_time_and_an_old_token_still_reads()
    {
        var service = new TokenEncryptionService();

        AssertFreshAndReadable(service.Encrypt, service.Decrypt, "access-local-demo-9");
        Assert.Equal("access-local-demo-9", service.Decrypt(OldForm("RenlaRa:BankToken:v1", "access-local-demo-9")));
    }

    [Fact]
    public void Tax_id_is_encrypted_afresh_each_time_and_an_old_tax_id_still_reads()
    {
        var service = new TaxIdEncryptionService();

        AssertFreshAndReadable(service.Encrypt, service.Decrypt, "123456789");
        Assert.Equal("123456789", service.Decrypt(OldForm("RenlaRa:TaxId:v1", "123456789")));
    }

    [Fact]
    public void Account_credential_is_encrypted_afresh_each_time_and_an_old_credential_still_reads()
    {
        var service = new AccountCredentialEncryptionService();

        AssertFreshAndReadable(service.Encrypt, service.Decrypt, "alice@example.com");
        Assert.Equal("alice@example.com", service.Decrypt(OldForm("RenlaRa:AccountCred:v1", "alice@example.com")));
    }

    [Fact]
    public void Api_key_is_encrypted_afresh_each_time_and_an_old_key_still_reads()
    {
        var service = new ApiKeyEncryptionService();

        AssertFreshAndReadable(service.Encrypt, service.Decrypt, "sk-ant-local-123");
        Assert.True(service.IsEncrypted(service.Encrypt("sk-ant-local-123")));
        Assert.Equal("sk-ant-local-123", service.Decrypt("enc:" + OldForm("RenlaRa:APIKey:v1", "sk-ant-local-123")));
    }

    private static void AssertFreshAndReadable(Func<string, string> encrypt, Func<string, string> decrypt, string text)
    {
        var first = encrypt(text);
        var second = encrypt(text);

        Assert.NotEqual(first, second);
        Assert.Equal(text, decrypt(first));
        Assert.Equal(text, decrypt(second));
    }

    // The old form: AES-CBC with a key hashed from the machine and domain names plus the purpose,
    // and the key's first 16 bytes as the IV.
    private static string OldForm(string purpose, string text)
    {
        var key = SHA256.HashData(Encoding.UTF8.GetBytes(
            Environment.MachineName + ":" + Environment.UserDomainName + ":" + purpose));
        using var aes = Aes.Create();
        aes.Key = key;
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), key[..16]));
    }
}
