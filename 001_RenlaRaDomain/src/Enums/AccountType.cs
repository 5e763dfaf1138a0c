namespace RenlaRa.Domain.Enums;

/// <summary>
/// Ledger type of an account row: the balance-sheet side or equity kind the account books to,
/// as the account list's row reads it (AccountRowViewModel.AccountType).
/// </summary>
public enum AccountType
{
    Asset,
    Liability,
    Payroll,
    RetainedEarnings,
    Owners_Equity,
    OpeningBalances,
    EconomicOutlay
}
