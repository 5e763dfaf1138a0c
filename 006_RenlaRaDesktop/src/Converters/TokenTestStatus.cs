namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Where a test of a bank connection's token stands, as the token status converters show it.
/// </summary>
public enum TokenTestStatus
{
    NotTested,
    Testing,
    Success,
    Error
}
