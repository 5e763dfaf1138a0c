namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Interface for providing company information from database settings.
/// </summary>
public interface ICompanyInfoProvider
{
    /// <summary>
    /// Values come from database settings, so they reflect whatever is stored there.
    /// </summary>
    string CompanyName { get; }
    string AddressLine1 { get; }
    string AddressLine2 { get; }
    string Phone { get; }
    string Email { get; }
    string Website { get; }
    string TaxId { get; }
}
