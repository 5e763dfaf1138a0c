/*
 * Reads a QIF file into ParsedTransaction entries and a metadata summary, using the Hazzik.Qif
 * library for the format itself. Both public methods read the whole stream as text, UTF-8 unless a
 * byte-order mark says otherwise, and load a QifDocument from it. ParseAsync sends the bank, cash,
 * credit card, liability and asset lists, in that order, through one mapping method with a running
 * row number. ExtractMetadataAsync counts the same lists and derives an account type and date
 * range. A load failure becomes a single invalid entry at row 0, or empty metadata, instead of an
 * exception.
 */
using Hazzik.Qif;
using Hazzik.Qif.Transactions;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace RenlaRa.Application.Import.Parsers;

public class QifParser : IFileParser
{
    public string[] SupportedExtensions => [".qif"];
    public string ParserName => "QIF";
    public string Description => "Quicken Interchange Format, a legacy format used by Quicken and other financial software.";

    /// <summary>
    /// The extension is lowercased with the invariant culture before matching, so ".QIF" is
    /// accepted.
    /// </summary>
    public bool CanParse(string extension) => 
        SupportedExtensions.Contains(extension.ToLowerInvariant());

    public async Task<IReadOnlyList<ParsedTransaction>> ParseAsync(
        Stream stream, 
        ImportOptionsDto options, 
        CancellationToken cancellationToken = default)
    {
        var transactions = new List<ParsedTransaction>();

        try
        {
            // The reader is disposed when the method ends, and disposing a StreamReader created
            // this way also closes the stream passed in.
            using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            var content = await reader.ReadToEndAsync(cancellationToken);
            // The entire file text is held in memory before QifDocument parses it through a
            // StringReader.
            var document = QifDocument.Load(new StringReader(content));
            
            // Parse bank transactions
            int rowNumber = 0;
            // rowNumber is not reset between lists, so it numbers transactions across the whole
            // file; with 3 bank and 2 cash transactions, the cash ones get rows 4 and 5. All five
            // lists go through the same mapping method because it takes the shared
            // BasicTransaction type.
            foreach (var tx in document.BankTransactions)
            {
                rowNumber++;
                var parsedTx = MapBankTransaction(tx, rowNumber);
                transactions.Add(parsedTx);
            }

            // Parse cash transactions
            foreach (var tx in document.CashTransactions)
            {
                rowNumber++;
                var parsedTx = MapBankTransaction(tx, rowNumber);
                transactions.Add(parsedTx);
            }

            // Parse credit card transactions
            foreach (var tx in document.CreditCardTransactions)
            {
                rowNumber++;
                var parsedTx = MapBankTransaction(tx, rowNumber);
                transactions.Add(parsedTx);
            }

            // Parse liability transactions
            foreach (var tx in document.LiabilityTransactions)
            {
                rowNumber++;
                var parsedTx = MapBankTransaction(tx, rowNumber);
                transactions.Add(parsedTx);
            }

            // Parse asset transactions
            foreach (var tx in document.AssetTransactions)
            {
                rowNumber++;
                var parsedTx = MapBankTransaction(tx, rowNumber);
                transactions.Add(parsedTx);
            }
        }
        catch (Exception ex)
        {
            // A failure while reading or loading ends parsing; entries already mapped are kept,
            // and one invalid entry with row 0 is appended.
            transactions.Add(ParsedTransaction.Invalid(0, $"Failed to parse QIF file: {ex.Message}"));
        }

        return transactions;
    }

    public async Task<ParsedFileMetadata> ExtractMetadataAsync(
        Stream stream, 
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            var content = await reader.ReadToEndAsync(cancellationToken);
            var document = QifDocument.Load(new StringReader(content));

            // Count total transactions
            int totalCount = document.BankTransactions.Count +
                             document.CashTransactions.Count +
                             document.CreditCardTransactions.Count +
                             document.LiabilityTransactions.Count +
                             document.AssetTransactions.Count;

            // Determine account type from first available transaction type
            string? accountType = null;
            // The account type follows a fixed priority, not file order: credit card, then bank
            // ("Checking"), cash, liability and asset. A file holding both bank and credit card
            // transactions is therefore labelled "CreditCard".
            if (document.CreditCardTransactions.Count > 0)
                accountType = "CreditCard";
            else if (document.BankTransactions.Count > 0)
                accountType = "Checking";
            else if (document.CashTransactions.Count > 0)
                accountType = "Cash";
            else if (document.LiabilityTransactions.Count > 0)
                accountType = "Liability";
            else if (document.AssetTransactions.Count > 0)
                accountType = "Asset";

            // Get date range from all transactions
            var allDates = new List<DateTime>();
            // Transactions with a default date are left out so they cannot drag the start date
            // down to DateTime.MinValue. TransactionCount above still counts them, although
            // ParseAsync reports them as invalid.
            allDates.AddRange(document.BankTransactions.Where(t => t.Date != default).Select(t => t.Date));
            allDates.AddRange(document.CashTransactions.Where(t => t.Date != default).Select(t => t.Date));
            allDates.AddRange(document.CreditCardTransactions.Where(t => t.Date != default).Select(t => t.Date));
            allDates.AddRange(document.LiabilityTransactions.Where(t => t.Date != default).Select(t => t.Date));
            allDates.AddRange(document.AssetTransactions.Where(t => t.Date != default).Select(t => t.Date));

            // If no dated transaction exists, both ends of the range are null; otherwise the time
            // of day is dropped by the DateOnly conversion.
            DateOnly? startDate = allDates.Count > 0 ? DateOnly.FromDateTime(allDates.Min()) : null;
            DateOnly? endDate = allDates.Count > 0 ? DateOnly.FromDateTime(allDates.Max()) : null;

            // Note: QIF format doesn't include opening/ending balance in the format

            return new ParsedFileMetadata
            {
                AccountType = accountType,
                TransactionCount = totalCount,
                StartDate = startDate,
                EndDate = endDate,
                SuggestedAccountName = accountType != null ? $"QIF {accountType}" : "QIF Import"
            };
        }
        catch
        {
            // Return empty metadata on failure (don't break the wizard)
            return ParsedFileMetadata.Empty;
        }
    }

    /// <summary>
    /// Maps one QIF transaction of any account kind. A default date, or a zero amount with both
    /// Payee and Memo blank, makes the entry invalid. Any other zero-amount entry is accepted.
    /// </summary>
    private static ParsedTransaction MapBankTransaction(BasicTransaction tx, int rowNumber)
    {
        try
        {
            // Validate required fields
            if (tx.Date == default)
            {
                return ParsedTransaction.Invalid(rowNumber, "Missing required field: Date");
            }

            // Amount validation - zero amounts might be valid for some entries (e.g., memos)
            if (tx.Amount == 0 && string.IsNullOrWhiteSpace(tx.Payee) && string.IsNullOrWhiteSpace(tx.Memo))
            {
                return ParsedTransaction.Invalid(rowNumber, "Transaction has no amount, payee, or memo");
            }

            // When Payee is present, it becomes the description and Memo goes to the memo output.
            // When Payee is blank, Memo becomes the description and the memo output is null, so
            // the same text is never repeated.
            var description = !string.IsNullOrWhiteSpace(tx.Payee) ? tx.Payee : tx.Memo;
            var payee = !string.IsNullOrWhiteSpace(tx.Payee) ? tx.Memo : null;
            
            // If both are empty, use a default description
            if (string.IsNullOrWhiteSpace(description))
            {
                // Reached only when both Payee and Memo are blank, which already rules out a zero
                // amount. So 25.00 gives "Deposit" and -25.00 gives "Withdrawal".
                description = tx.Amount >= 0 ? "Deposit" : "Withdrawal";
            }

            // Generate import ID from available fields
            var importId = GenerateImportId(tx, rowNumber);

            // Determine transaction type based on QIF fields
            var transactionType = DetermineTransactionType(tx);

            // Check if this is a transfer category (enclosed in [])
            bool isTransfer = IsTransferCategory(tx.Category);
            // For "[Savings]", isTransfer is true and transferAccountName is "Savings". The
            // category is then not passed on as categoryPath.
            string? transferAccountName = ExtractTransferAccountName(tx.Category);

            return ParsedTransaction.Valid(
                rowNumber: rowNumber,
                date: DateOnly.FromDateTime(tx.Date),
                amount: tx.Amount,
                payee: description.Trim(),
                memo: payee?.Trim(),
                checkNumber: tx.Number?.Trim(),
                importId: importId,
                transactionType: transactionType,
                categoryPath: isTransfer ? null : tx.Category?.Trim(),
                isTransfer: isTransfer,
                transferAccountName: transferAccountName
            );
        }
        catch (Exception ex)
        {
            // Any exception during mapping becomes an invalid entry for this row only, so later
            // transactions are still mapped.
            return ParsedTransaction.Invalid(rowNumber, $"Error parsing transaction: {ex.Message}");
        }
    }

    /// <summary>
    /// The ID is "QIF-" plus the first 16 hex characters (64 bits) of a SHA-256 over the date, the
    /// amount to two decimals, payee, memo and number, with null fields interpolated as empty. Only
    /// transaction content is hashed, so a transaction keeps its ID across re-imports regardless of
    /// position, and identical transactions in one file share an ID.
    /// </summary>
    private static string GenerateImportId(BasicTransaction tx, int rowNumber)
    {
        // Create a unique ID based on date, amount, payee, memo, and reference
        var uniqueString = $"{tx.Date:yyyyMMdd}|{tx.Amount:F2}|{tx.Payee}|{tx.Memo}|{tx.Number}";
        
        using var sha256 = SHA256.Create();
        var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(uniqueString));
        var hash = Convert.ToHexString(hashBytes).Substring(0, 16);
        return $"QIF-{hash}";
    }

    /// <summary>
    /// A non-empty Number yields "CHECK" even when the category is a bracketed transfer. Otherwise
    /// a transfer yields "XFER", and anything else is split by sign, with zero counting as
    /// "CREDIT".
    /// </summary>
    private static string? DetermineTransactionType(BasicTransaction tx)
    {
        // QIF uses N field for check/reference numbers
        if (!string.IsNullOrEmpty(tx.Number))
            return "CHECK";
        
        // Check if it's a transfer (category enclosed in brackets)
        if (IsTransferCategory(tx.Category))
            return "XFER";

        // Determine debit/credit based on amount sign
        return tx.Amount < 0 ? "DEBIT" : "CREDIT";
    }

    /// <summary>
    /// The length test rejects "[]", so a transfer category needs at least one character inside the
    /// brackets, as in "[A]".
    /// </summary>
    private static bool IsTransferCategory(string? category)
    {
        return !string.IsNullOrEmpty(category) && 
               category.StartsWith('[') && 
               category.EndsWith(']') && 
               category.Length > 2;
    }

    private static string? ExtractTransferAccountName(string? category)
    {
        if (IsTransferCategory(category))
        {
            // The range drops the first and last characters. The name is not trimmed, so "[
            // Savings ]" gives " Savings ".
            return category![1..^1]; // Remove [ and ]
        }
        return null;
    }
}
