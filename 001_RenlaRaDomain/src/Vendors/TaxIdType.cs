namespace RenlaRa.Domain.Vendors;

/// <summary>
/// Type of tax identification number.
/// </summary>
public enum TaxIdType
{
    /// <summary>Employer Identification Number (business)</summary>
    EIN = 1,

    /// <summary>Social Security Number (individual)</summary>
    SSN = 2
}
