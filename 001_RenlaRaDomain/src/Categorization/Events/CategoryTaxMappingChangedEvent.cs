using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Events;

/// <summary>
/// Domain event raised when a category's tax mapping is changed.
/// </summary>
public record CategoryTaxMappingChangedEvent(
    CategoryId CategoryId,
    TaxCategoryId OldTaxCategoryId,
    TaxCategoryId NewTaxCategoryId) : DomainEvent;
