/*
 * Encrypts, decrypts, masks, validates and formats nine-digit EIN and SSN values. Encrypt, Mask,
 * IsValidFormat and Format first strip hyphens and spaces, so "12-345 6789" and "123456789" are
 * treated the same. Encrypt stores the cleaned digits under the per-user data-protection key ring
 * with the prefix. Decrypt also reads the older unprefixed AES-CBC form keyed by machine name and
 * user domain. DecryptAndMask chains Decrypt into Mask, so a value that fails to decrypt shows as
 * empty rather than masked.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.DataProtection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Infrastructure.Data.Services.Encryption;

public class TaxIdEncryptionService : ITaxIdEncryptionService
{
    // New tax IDs are protected with the per-user key ring (random IV, authenticated) and carry
    // this prefix; text without it is in the old machine-derived form and is only read.
    private const string ProtectedPrefix = "dp:";
    /// <summary>
    /// The purpose string keeps these payloads separate from those of other protectors on the same
    /// key ring, so a credential payload cannot be unprotected here.
    /// </summary>
    private static readonly IDataProtector Protector =
        PerUserDataProtection.Provider.CreateProtector("RenlaRa:TaxId:v1");

    private readonly byte[] _key;
    private readonly byte[] _iv;

    public TaxIdEncryptionService()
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
               "RenlaRa:TaxId:v1";
    }

    public string Encrypt(string taxId)
    {
        if (string.IsNullOrWhiteSpace(taxId))
            return string.Empty;

        // Only the cleaned digits are protected, so Decrypt returns "123456789" for the input
        // "12-3456789"; Format restores the hyphens.
        var cleaned = taxId.Replace("-", "").Replace(" ", "").Trim();

        return ProtectedPrefix + Protector.Protect(cleaned);
    }

    public string Decrypt(string encryptedTaxId)
    {
        if (string.IsNullOrWhiteSpace(encryptedTaxId))
            return string.Empty;

        try
        {
            if (encryptedTaxId.StartsWith(ProtectedPrefix))
                return Protector.Unprotect(encryptedTaxId[ProtectedPrefix.Length..]);

            using var aes = Aes.Create();
            aes.Key = _key;
            aes.IV = _iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor();
            byte[] encryptedBytes = Convert.FromBase64String(encryptedTaxId);
            byte[] decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

            return Encoding.UTF8.GetString(decryptedBytes);
        }
        catch
        {
            // Bad Base64, a wrong key or a tampered protected payload all end here as an empty
            // string.
            return string.Empty;
        }
    }

    public string Mask(string taxId, TaxIdType? taxIdType)
    {
        if (string.IsNullOrWhiteSpace(taxId))
            return string.Empty;

        var cleaned = taxId.Replace("-", "").Replace(" ", "").Trim();

        // Anything shorter than four characters after cleaning masks to a fixed "****", revealing
        // no digits.
        if (cleaned.Length < 4)
            return "****";

        var last4 = cleaned.Substring(cleaned.Length - 4);

        // For "123456789", an EIN masks to "**-***6789", an SSN to "***-**-6789", and a null or
        // other type to "*****6789". Longer inputs still show only their last four characters.
        return taxIdType switch
        {
            TaxIdType.EIN => $"**-***{last4}",
            TaxIdType.SSN => $"***-**-{last4}",
            _ => $"*****{last4}"
        };
    }

    public string DecryptAndMask(string encryptedTaxId, TaxIdType? taxIdType)
    {
        var decrypted = Decrypt(encryptedTaxId);
        return Mask(decrypted, taxIdType);
    }

    public string MaskDecrypted(string decryptedTaxId, TaxIdType? taxIdType)
    {
        return Mask(decryptedTaxId, taxIdType);
    }

    public bool IsValidFormat(string taxId, TaxIdType taxIdType)
    {
        if (string.IsNullOrWhiteSpace(taxId))
            return false;

        var cleaned = taxId.Replace("-", "").Replace(" ", "").Trim();

        // Both types need exactly nine digits after cleaning. An unrecognised type is rejected
        // even when the digits pass.
        if (cleaned.Length != 9 || !cleaned.All(char.IsDigit))
            return false;

        return taxIdType switch
        {
            TaxIdType.EIN => ValidateEIN(cleaned),
            TaxIdType.SSN => ValidateSSN(cleaned),
            _ => false
        };
    }

    public string Format(string taxId, TaxIdType taxIdType)
    {
        if (string.IsNullOrWhiteSpace(taxId))
            return string.Empty;

        var cleaned = taxId.Replace("-", "").Replace(" ", "").Trim();

        // A value that is not nine characters after cleaning is returned as given, with its
        // original hyphens and spaces.
        if (cleaned.Length != 9)
            return taxId;

        // EIN "123456789" becomes "12-3456789", and SSN "123456789" becomes "123-45-6789".
        return taxIdType switch
        {
            TaxIdType.EIN => $"{cleaned.Substring(0, 2)}-{cleaned.Substring(2)}",
            TaxIdType.SSN => $"{cleaned.Substring(0, 3)}-{cleaned.Substring(3, 2)}-{cleaned.Substring(5)}",
            _ => taxId
        };
    }

    private static bool ValidateEIN(string ein)
    {
        // EIN format: XX-XXXXXXX (first 2 digits = campus/area code)
        // Valid area codes are 01-99, but some are invalid (7, 8, 9, 17, 18, 19, 28, 29, 49, 69, 70, 78, 79, 89, 93)
        if (ein.Length != 9)
            return false;

        // For "123456789" the prefix is 12, which passes; "00" parses to 0 and fails the lower
        // bound.
        var prefix = int.Parse(ein.Substring(0, 2));
        
        var invalidPrefixes = new[] { 7, 8, 9, 17, 18, 19, 28, 29, 49, 69, 70, 78, 79, 89, 93 };
        
        return prefix >= 1 && prefix <= 99 && !invalidPrefixes.Contains(prefix);
    }

    private static bool ValidateSSN(string ssn)
    {
        // SSN format: XXX-XX-XXXX
        // Invalid: 000, 666, or 900-999 in first 3 digits
        // Invalid: 00 in middle 2 digits
        // Invalid: 0000 in last 4 digits
        if (ssn.Length != 9)
            return false;

        // For "123456789" the parts are area "123", group "45" and serial "6789", none of which is
        // rejected below.
        var area = ssn.Substring(0, 3);
        var group = ssn.Substring(3, 2);
        var serial = ssn.Substring(5);

        // Check area number (first 3 digits)
        if (area == "000" || area == "666" || area[0] == '9')
            return false;

        // Check group number (middle 2 digits)
        if (group == "00")
            return false;

        // Check serial number (last 4 digits)
        if (serial == "0000")
            return false;

        return true;
    }
}
