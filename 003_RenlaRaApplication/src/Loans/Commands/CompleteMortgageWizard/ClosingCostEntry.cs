/*
 * Immutable record pairing a closing cost's description and amount with a category name.
 */
namespace RenlaRa.Application.Loans.Commands.CompleteMortgageWizard;

public record ClosingCostEntry(
    string Description,
    decimal Amount,
    string CategoryName
);
