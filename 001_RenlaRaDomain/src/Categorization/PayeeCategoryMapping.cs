using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Cached mapping of normalized payee name to suggested category and business type.
/// </summary>
public record PayeeCategoryMapping(
    string       NormalizedName,
    string       DisplayName,
    Guid         CategoryId,
    BusinessType BusinessType,
    int          TransactionCount);
