/*
 * Represents one transaction row read from an import file: its row number, date, signed amount,
 * payee, and optional memo, check number, import id and type. Construction goes through Create,
 * which checks the row number and payee and turns a blank memo into null. FromOfx and FromCsv map
 * format-specific fields onto Create, and WithMemo rebuilds a copy through the same checks.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

public sealed record ImportedTransaction : ValueObject
{
    public int RowNumber { get; }
    public DateOnly Date { get; }
    public decimal Amount { get; }
    public string Payee { get; }
    public string? Memo { get; }
    public string? CheckNumber { get; }
    public string? ImportId { get; }
    public string? TransactionType { get; }

    private ImportedTransaction(
        int rowNumber,
        DateOnly date,
        decimal amount,
        string payee,
        string? memo,
        string? checkNumber,
        string? importId,
        string? transactionType)
    {
        RowNumber = rowNumber;
        Date = date;
        Amount = amount;
        Payee = payee;
        Memo = memo;
        CheckNumber = checkNumber;
        ImportId = importId;
        TransactionType = transactionType;
    }

    public static ImportedTransaction Create(
        int rowNumber,
        DateOnly date,
        decimal amount,
        string payee,
        string? memo = null,
        string? checkNumber = null,
        string? importId = null,
        string? transactionType = null)
    {
        if (rowNumber < 1)
            throw new ArgumentOutOfRangeException(nameof(rowNumber), "Row number must be at least 1.");

        // FromOfx and FromCsv pass name and description here, so a blank name or description is
        // rejected as well.
        if (string.IsNullOrWhiteSpace(payee))
            throw new ArgumentException("Payee cannot be null or whitespace.", nameof(payee));

        // Only memo is normalised. Check number, import id and type are stored as given, so a
        // whitespace import id still makes HasImportId true.
        return new ImportedTransaction(
            rowNumber: rowNumber,
            date: date,
            amount: amount,
            payee: payee,
            memo: string.IsNullOrWhiteSpace(memo) ? null : memo,
            checkNumber: checkNumber,
            importId: importId,
            transactionType: transactionType);
    }

    /// <summary>
    /// The OFX name becomes the payee and fitId becomes the import id; the check number is left
    /// null.
    /// </summary>
    public static ImportedTransaction FromOfx(
        int rowNumber,
        DateOnly date,
        decimal amount,
        string name,
        string fitId,
        string? memo = null,
        string? transactionType = null)
    {
        return Create(
            rowNumber: rowNumber,
            date: date,
            amount: amount,
            payee: name,
            memo: memo,
            checkNumber: null,
            importId: fitId,
            transactionType: transactionType);
    }

    public static ImportedTransaction FromCsv(
        int rowNumber,
        DateOnly date,
        decimal amount,
        string description,
        string? checkNumber = null)
    {
        return Create(
            rowNumber: rowNumber,
            date: date,
            amount: amount,
            payee: description,
            memo: null,
            checkNumber: checkNumber,
            importId: null,
            transactionType: null);
    }

    /// <summary>
    /// The sign decides the direction: -42.50 is a withdrawal with AbsoluteAmount 42.50, and 0 is
    /// neither a deposit nor a withdrawal.
    /// </summary>
    public bool IsDeposit => Amount > 0;

    public bool IsWithdrawal => Amount < 0;

    public decimal AbsoluteAmount => Math.Abs(Amount);

    public bool HasImportId => !string.IsNullOrEmpty(ImportId);

    public bool HasMemo => !string.IsNullOrEmpty(Memo);

    public bool HasCheckNumber => !string.IsNullOrEmpty(CheckNumber);

    /// <summary>
    /// Payee "Grocer" with memo "Weekly" gives "Grocer - Weekly"; without a memo, only the payee is
    /// returned.
    /// </summary>
    public string Description => HasMemo ? $"{Payee} - {Memo}" : Payee;

    /// <summary>
    /// Because the copy goes through Create, a blank memo clears the memo and every field is
    /// checked again.
    /// </summary>
    public ImportedTransaction WithMemo(string memo)
    {
        return Create(
            rowNumber: RowNumber,
            date: Date,
            amount: Amount,
            payee: Payee,
            memo: memo,
            checkNumber: CheckNumber,
            importId: ImportId,
            transactionType: TransactionType);
    }
}
