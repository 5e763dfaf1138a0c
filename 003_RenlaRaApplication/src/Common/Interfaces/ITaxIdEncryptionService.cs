using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for encrypting/decrypting Tax ID (SSN/EIN) values.
/// </summary>
public interface ITaxIdEncryptionService
{
    /// <summary>
    /// Encrypts a tax ID value.
    /// </summary>
    /// <param name="taxId">The plain text tax ID (digits only).</param>
    /// <returns>Base64 encoded encrypted value.</returns>
    string Encrypt(string taxId);

    /// <summary>
    /// Decrypts a tax ID value.
    /// </summary>
    /// <param name="encryptedTaxId">The Base64 encoded encrypted value.</param>
    /// <returns>The plain text tax ID (digits only).</returns>
    string Decrypt(string encryptedTaxId);

    /// <summary>
    /// Masks a tax ID for display (shows only last 4 digits).
    /// </summary>
    /// <param name="taxId">The plain text tax ID (digits only).</param>
    /// <param name="taxIdType">The type of tax ID (used for formatting).</param>
    /// <returns>Masked display string (e.g., "***-**-1234").</returns>
    string Mask(string taxId, TaxIdType? taxIdType);

    /// <summary>
    /// Decrypts and masks a tax ID value for display.
    /// </summary>
    /// <param name="encryptedTaxId">The Base64 encoded encrypted value.</param>
    /// <param name="taxIdType">The type of tax ID (used for formatting).</param>
    /// <returns>Masked display string.</returns>
    string DecryptAndMask(string encryptedTaxId, TaxIdType? taxIdType);

    /// <summary>
    /// Masks an already-decrypted tax ID for display (shows only last 4 digits).
    /// </summary>
    /// <param name="decryptedTaxId">The already-decrypted tax ID (digits only).</param>
    /// <param name="taxIdType">The type of tax ID (used for formatting).</param>
    /// <returns>Masked display string (e.g., "***-**-1234").</returns>
    string MaskDecrypted(string decryptedTaxId, TaxIdType? taxIdType);

    /// <summary>
    /// Validates the format of a tax ID.
    /// </summary>
    /// <param name="taxId">The tax ID to validate (may include dashes).</param>
    /// <param name="taxIdType">The expected type of tax ID.</param>
    /// <returns>True if the format is valid for the specified type.</returns>
    bool IsValidFormat(string taxId, TaxIdType taxIdType);

    /// <summary>
    /// Formats a raw tax ID with the appropriate display format.
    /// </summary>
    /// <param name="taxId">The raw tax ID (digits only).</param>
    /// <param name="taxIdType">The type of tax ID.</param>
    /// <returns>Formatted tax ID (e.g., "123-45-6789" for SSN, "12-3456789" for EIN).</returns>
    string Format(string taxId, TaxIdType taxIdType);
}
