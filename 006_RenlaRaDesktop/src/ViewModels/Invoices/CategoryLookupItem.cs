/*
 * Immutable lookup entry pairing a display name with an Id that may be null.
 */
namespace RenlaRa.Desktop.ViewModels.Invoices;

public record CategoryLookupItem(Guid? Id, string Name);
