namespace RenlaRa.Domain.Services;

/// <summary>
/// Specifies how a service is priced on invoices.
/// </summary>
public enum RateType
{
    /// <summary>
    /// Rate is per hour — line quantity represents hours worked.
    /// </summary>
    Hourly = 0,

    /// <summary>
    /// Rate is a flat fee — line quantity is always 1.
    /// </summary>
    Fixed = 1,

    /// <summary>
    /// Rate is per unit — line quantity represents number of units.
    /// </summary>
    PerUnit = 2
}
