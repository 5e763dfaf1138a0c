/*
 * Immutable service lookup entry with its default rate, rate type and preformatted rate text.
 */
using RenlaRa.Domain.Services;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public record ServiceLookupItem(Guid Id, string Name, decimal DefaultRate, RateType RateType, string FormattedRate);
