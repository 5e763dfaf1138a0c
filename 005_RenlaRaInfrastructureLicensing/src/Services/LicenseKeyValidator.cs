using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Options;
using RenlaRa.Infrastructure.Licensing.Configuration;
using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Checks license keys against the configured public key.
/// A signed key reads "OL-" + base64url(LicenseInfo JSON) + "." + base64url(signature), the
/// signature made over the JSON bytes with SHA-256 by the vendor's private key: ECDSA (IEEE P1363)
/// or RSA (PKCS#1 v1.5), as the public key's algorithm says. The public key is a
/// SubjectPublicKeyInfo, PEM or plain base64. Without a public key no key validates.
/// </summary>
public sealed partial class LicenseKeyValidator : ILicenseKeyValidator
{
    private const string Prefix = "OL-";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly LicensingOptions _options;

    public LicenseKeyValidator(IOptions<LicensingOptions> options)
    {
        _options = options.Value;
    }

    /// <inheritdoc />
    public LicenseInfo? Validate(string licenseKey)
    {
        if (string.IsNullOrWhiteSpace(_options.PublicKey) || !IsValidFormat(licenseKey))
            return null;

        var parts = licenseKey[Prefix.Length..].Split('.');
        if (parts.Length != 2)
            return null;

        try
        {
            var payload = Base64Url.DecodeFromChars(parts[0]);
            var signature = Base64Url.DecodeFromChars(parts[1]);

            if (!VerifySignature(payload, signature))
                return null;

            var info = JsonSerializer.Deserialize<LicenseInfo>(payload, JsonOptions);
            return string.IsNullOrEmpty(info?.Id) ? null : info;
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or CryptographicException or JsonException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public bool IsValidFormat(string licenseKey)
    {
        // Signed keys and the grouped "OL-XXXXX-XXXXX-..." form both pass; only the server knows
        // the latter.
        return !string.IsNullOrEmpty(licenseKey)
               && licenseKey.StartsWith(Prefix, StringComparison.Ordinal)
               && KeyBody().IsMatch(licenseKey[Prefix.Length..]);
    }

    private bool VerifySignature(byte[] payload, byte[] signature)
    {
        var text = _options.PublicKey.Trim();
        var spki = text.Contains("-----BEGIN", StringComparison.Ordinal)
            ? Convert.FromBase64String(text[PemEncoding.Find(text).Base64Data])
            : Convert.FromBase64String(text);

        var publicKey = System.Security.Cryptography.X509Certificates.PublicKey
            .CreateFromSubjectPublicKeyInfo(spki, out _);

        using var ecdsa = publicKey.GetECDsaPublicKey();
        if (ecdsa is not null)
            return ecdsa.VerifyData(payload, signature, HashAlgorithmName.SHA256);

        using var rsa = publicKey.GetRSAPublicKey();
        if (rsa is not null)
            return rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        return false;
    }

    [GeneratedRegex("^[A-Za-z0-9_.-]+$")]
    private static partial Regex KeyBody();
}
