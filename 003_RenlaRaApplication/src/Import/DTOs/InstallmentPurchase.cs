namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// A single purchase charged in multiple installments on a credit card.
/// </summary>
public record InstallmentPurchase(
    DateOnly PurchaseDate,
    string Description,
    decimal FullPrincipal);
