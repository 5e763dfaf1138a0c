namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// How amounts are shown in transaction grids: separate debit and credit columns, or one signed
/// amount column.
/// </summary>
public enum AmountDisplayMode
{
    DebitCredit,
    SingleColumn
}
