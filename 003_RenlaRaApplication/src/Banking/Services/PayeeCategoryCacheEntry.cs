using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Cache entry for payee-to-category mapping with business type classification
/// </summary>
public record PayeeCategoryCacheEntry(
    Guid CategoryId,
    string CategoryName,
    string CategoryPath,
    BusinessType BusinessType,
    decimal Confidence,
    int UsageCount);
