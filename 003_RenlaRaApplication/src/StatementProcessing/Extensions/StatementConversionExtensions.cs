/*
 * Maps data between the shapes used by import, reconciliation and unified statement processing:
 * StatementTransaction, ParsedTransaction, ParsedStatementTransaction, RegisterTransaction, the
 * two parse-result types and the two metadata types. Each collection method delegates to its
 * single-item converter and materializes with ToList. The result converters reuse the transaction
 * converters, so a failed or valid result is mapped the same way its rows are. Round trips are
 * lossy in places: confidence is reset to 1.0, some fields are dropped or nulled, and the fallback
 * strings below replace missing values.
 */
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.StatementProcessing.Models;

namespace RenlaRa.Application.StatementProcessing.Extensions;

/// <summary>
/// Extension methods for converting between statement processing formats.
/// </summary>
public static class StatementConversionExtensions
{
    // ===== StatementTransaction → ParsedTransaction =====

    /// <summary>
    /// Convert unified StatementTransaction to import ParsedTransaction.
    /// </summary>
    public static ParsedTransaction ToImportTransaction(this StatementTransaction source)
    {
        // An invalid row keeps only its row number and error text. A null validation error becomes
        // the generic "Invalid transaction" message, so the import side always receives some text.
        if (!source.IsValid)
        {
            return ParsedTransaction.Invalid(
                source.RowNumber,
                source.ValidationError ?? "Invalid transaction");
        }

        // The unified Description becomes the import payee. Confidence and raw line have no
        // counterpart here and are not carried over.
        return ParsedTransaction.Valid(
            rowNumber: source.RowNumber,
            date: source.Date,
            amount: source.Amount,
            payee: source.Description,
            memo: source.Memo,
            checkNumber: source.CheckNumber,
            importId: source.ImportId,
            transactionType: source.TransactionType,
            checkImageBase64: source.CheckImageBase64,
            ocrPayee: source.OcrPayee);
    }

    /// <summary>
    /// Convert collection of StatementTransaction to ParsedTransactions.
    /// </summary>
    public static IReadOnlyList<ParsedTransaction> ToImportTransactions(
        this IEnumerable<StatementTransaction> source)
    {
        // ToList enumerates the source once and runs every conversion eagerly, so later reads of
        // the list do not repeat the mapping.
        return source.Select(t => t.ToImportTransaction()).ToList();
    }

    // ===== ParsedTransaction → StatementTransaction =====

    /// <summary>
    /// Convert import ParsedTransaction to unified StatementTransaction.
    /// </summary>
    public static StatementTransaction ToStatementTransaction(this ParsedTransaction source)
    {
        // This mirrors the check above in the other direction, and the same fallback message is
        // used when ErrorMessage is null.
        if (!source.IsValid)
        {
            return StatementTransaction.Invalid(
                source.RowNumber,
                source.ErrorMessage ?? "Invalid transaction");
        }

        // The nullable date and amount collapse to their type defaults when absent; for example, a
        // missing amount becomes 0. A null payee becomes an empty description. Confidence is fixed
        // at 1.0 and the raw line is null whatever the source holds.
        return StatementTransaction.Create(
            rowNumber: source.RowNumber,
            date: source.Date.GetValueOrDefault(),
            amount: source.Amount.GetValueOrDefault(),
            description: source.Payee ?? string.Empty,
            memo: source.Memo,
            checkNumber: source.CheckNumber,
            transactionType: source.TransactionType,
            importId: source.ImportId,
            confidence: 1.0m,
            rawLine: null,
            checkImageBase64: source.CheckImageBase64,
            ocrPayee: source.OcrPayee);
    }

    /// <summary>
    /// Convert collection of ParsedTransaction to StatementTransactions.
    /// </summary>
    public static IReadOnlyList<StatementTransaction> ToStatementTransactions(
        this IEnumerable<ParsedTransaction> source)
    {
        // This is the path ToProcessingResult uses for a parse result's rows, so invalid rows pass
        // through as invalid unified transactions rather than being filtered out.
        return source.Select(t => t.ToStatementTransaction()).ToList();
    }

    // ===== StatementTransaction → ParsedStatementTransaction (Reconciliation) =====

    /// <summary>
    /// Convert unified StatementTransaction to reconciliation ParsedStatementTransaction.
    /// </summary>
    public static ParsedStatementTransaction ToReconciliationTransaction(this StatementTransaction source)
    {
        // Type is derived only from the amount's sign: -25.00 gives "debit", while 0 and 40.00
        // both give "credit". Validity, memo, check number, import id and confidence are not
        // transferred.
        return new ParsedStatementTransaction
        {
            Index = source.RowNumber,
            Date = source.Date,
            Description = source.Description,
            Amount = source.Amount,
            Type = source.Amount < 0 ? "debit" : "credit",
            RawLine = source.RawLine,
            CheckImageBase64 = source.CheckImageBase64,
            OcrPayee = source.OcrPayee
        };
    }

    /// <summary>
    /// Convert collection of StatementTransaction to reconciliation ParsedStatementTransactions.
    /// </summary>
    public static List<ParsedStatementTransaction> ToReconciliationTransactions(
        this IEnumerable<StatementTransaction> source)
    {
        return source.Select(t => t.ToReconciliationTransaction()).ToList();
    }

    // ===== ParsedStatementTransaction → StatementTransaction =====

    /// <summary>
    /// Convert reconciliation ParsedStatementTransaction to unified StatementTransaction.
    /// </summary>
    public static StatementTransaction ToUnifiedTransaction(this ParsedStatementTransaction source)
    {
        // Memo, check number and import id become null. The reconciliation Type string is passed
        // through unchanged as the transaction type rather than being recomputed from the amount.
        return StatementTransaction.Create(
            rowNumber: source.Index,
            date: source.Date,
            amount: source.Amount,
            description: source.Description,
            memo: null,
            checkNumber: null,
            transactionType: source.Type,
            importId: null,
            confidence: 1.0m,
            rawLine: source.RawLine,
            checkImageBase64: source.CheckImageBase64,
            ocrPayee: source.OcrPayee);
    }

    /// <summary>
    /// Convert collection of reconciliation ParsedStatementTransactions to StatementTransactions.
    /// </summary>
    public static IReadOnlyList<StatementTransaction> ToUnifiedTransactions(
        this IEnumerable<ParsedStatementTransaction> source)
    {
        return source.Select(t => t.ToUnifiedTransaction()).ToList();
    }

    // ===== BankStatementParseResult → StatementProcessingResult =====

    /// <summary>
    /// Convert BankStatementParseResult to unified StatementProcessingResult.
    /// </summary>
    public static StatementProcessingResult ToProcessingResult(
        this BankStatementParseResult source,
        string fileName = "")
    {
        // A failed parse maps to a failed result with the file type fixed to "PDF". The raw
        // extracted text is kept, and a null error falls back to "Unknown error".
        if (!source.Success)
        {
            return StatementProcessingResult.Failed(
                source.ErrorMessage ?? "Unknown error",
                fileType: "PDF",
                fileName: fileName,
                rawExtractedText: source.RawExtractedText);
        }

        // TransactionCount is the full row count of the source, including rows that will convert
        // as invalid.
        var metadata = new StatementMetadata
        {
            StatementStartDate = source.StatementStartDate,
            StatementEndDate = source.StatementEndDate,
            BeginningBalance = source.BeginningBalance,
            EndingBalance = source.EndingBalance,
            BankName = source.BankName,
            AccountType = source.AccountType,
            AccountNumber = source.AccountNumber,
            TransactionCount = source.Transactions.Count
        };

        var transactions = source.Transactions.ToStatementTransactions();

        // The balance validation result stays null when the source holds no pass/fail value, so
        // callers must handle its absence.
        BalanceValidationResult? balanceResult = null;
        if (source.BalanceValidationPassed.HasValue)
        {
            // The boolean only selects Pass or Fail; missing balances are passed as 0m. For
            // example, beginning null, ending 500 and calculated 499.99 are sent as 0, 500 and
            // 499.99, along with the same fixed 0.01 value. Only the Fail branch passes the
            // warning text.
            balanceResult = source.BalanceValidationPassed.Value
                ? BalanceValidationResult.Pass(
                    source.BeginningBalance ?? 0m,
                    source.EndingBalance ?? 0m,
                    source.CalculatedEndingBalance ?? 0m,
                    0.01m)
                : BalanceValidationResult.Fail(
                    source.BeginningBalance ?? 0m,
                    source.EndingBalance ?? 0m,
                    source.CalculatedEndingBalance ?? 0m,
                    0.01m,
                    source.ValidationWarning);
        }

        // File type is again fixed to "PDF" and processing time is reported as 0.
        return StatementProcessingResult.Successful(
            fileType: "PDF",
            fileName: fileName,
            metadata: metadata,
            transactions: transactions,
            confidence: source.Confidence,
            providerName: source.ProviderName,
            processingTimeMs: 0,
            balanceValidation: balanceResult,
            rawExtractedText: source.RawExtractedText);
    }

    /// <summary>
    /// Convert StatementProcessingResult to BankStatementParseResult (for Import module).
    /// </summary>
    public static BankStatementParseResult ToBankStatementParseResult(
        this StatementProcessingResult source)
    {
        // A failure keeps only the message, with the same "Unknown error" fallback, and the raw
        // text.
        if (!source.Success)
        {
            return BankStatementParseResult.Failed(
                source.ErrorMessage ?? "Unknown error",
                source.RawExtractedText);
        }

        // Rows are converted back through ToImportTransactions, and a null provider name becomes
        // "Unknown". Metadata fields without a parameter here, such as AccountId, RoutingNumber,
        // Currency and TransactionCount, are not carried into the import result.
        return BankStatementParseResult.Successful(
            transactions: source.Transactions.ToImportTransactions(),
            confidence: source.Confidence,
            providerName: source.ProviderName ?? "Unknown",
            startDate: source.Metadata.StatementStartDate,
            endDate: source.Metadata.StatementEndDate,
            beginningBalance: source.Metadata.BeginningBalance,
            endingBalance: source.Metadata.EndingBalance,
            accountNumber: source.Metadata.AccountNumber,
            accountType: source.Metadata.AccountType,
            bankName: source.Metadata.BankName,
            rawText: source.RawExtractedText);
    }

    // ===== ParsedFileMetadata → StatementMetadata =====

    /// <summary>
    /// Convert import ParsedFileMetadata to unified StatementMetadata.
    /// </summary>
    public static StatementMetadata ToStatementMetadata(this ParsedFileMetadata source)
    {
        // The field names differ between the two shapes: InstitutionName maps to BankName and
        // AccountLast4 to AccountNumber. ToParsedFileMetadata reverses both mappings.
        return new StatementMetadata
        {
            StatementStartDate = source.StartDate,
            StatementEndDate = source.EndDate,
            BeginningBalance = source.BeginningBalance,
            EndingBalance = source.EndingBalance,
            BankName = source.InstitutionName,
            AccountType = source.AccountType,
            AccountNumber = source.AccountLast4,
            AccountId = source.AccountId,
            RoutingNumber = source.RoutingNumber,
            InstitutionId = source.InstitutionId,
            Currency = source.Currency,
            TransactionCount = source.TransactionCount,
            SuggestedAccountName = source.SuggestedAccountName
        };
    }

    /// <summary>
    /// Convert unified StatementMetadata to import ParsedFileMetadata.
    /// </summary>
    public static ParsedFileMetadata ToParsedFileMetadata(
        this StatementMetadata source,
        bool isPdfStatement = false,
        decimal? parseConfidence = null,
        string? providerName = null,
        bool? balanceValidationPassed = null,
        decimal? calculatedEndingBalance = null,
        string? validationWarning = null)
    {
        // Parse-quality fields come only from the optional parameters, so a plain call yields
        // IsPdfStatement false and null confidence, provider and validation values. A missing
        // suggested account name is filled in by GenerateSuggestedAccountName.
        return new ParsedFileMetadata
        {
            AccountType = source.AccountType,
            AccountId = source.AccountId,
            AccountLast4 = source.AccountNumber,
            InstitutionName = source.BankName,
            InstitutionId = source.InstitutionId,
            RoutingNumber = source.RoutingNumber,
            Currency = source.Currency,
            StartDate = source.StatementStartDate,
            EndDate = source.StatementEndDate,
            BeginningBalance = source.BeginningBalance,
            EndingBalance = source.EndingBalance,
            IsPdfStatement = isPdfStatement,
            ParseConfidence = parseConfidence,
            ParserProviderName = providerName,
            TransactionCount = source.TransactionCount,
            SuggestedAccountName = source.SuggestedAccountName ?? source.GenerateSuggestedAccountName(),
            BalanceValidationPassed = balanceValidationPassed,
            CalculatedEndingBalance = calculatedEndingBalance,
            ValidationWarning = validationWarning
        };
    }

    // ===== TransactionDto → RegisterTransaction =====

    /// <summary>
    /// Convert TransactionDto to unified RegisterTransaction.
    /// </summary>
    public static RegisterTransaction ToRegisterTransaction(this Transactions.DTOs.TransactionDto source)
    {
        // The status comparison is exact and case-sensitive. Only "Cleared" or "Reconciled" count
        // as cleared; any other value, including null, gives false.
        bool isCleared = source.Status == "Cleared" || source.Status == "Reconciled";
        // The payee falls back from the display name to the original name, then to an empty
        // string.
        return RegisterTransaction.Create(
            id: source.Id,
            date: source.Date,
            amount: source.Amount,
            payee: source.PayeeDisplayName ?? source.PayeeOriginalName ?? string.Empty,
            checkNumber: source.CheckNumber,
            isCleared: isCleared);
    }

    /// <summary>
    /// Convert collection of TransactionDto to RegisterTransactions.
    /// </summary>
    public static IReadOnlyList<RegisterTransaction> ToRegisterTransactions(
        this IEnumerable<Transactions.DTOs.TransactionDto> source)
    {
        // This is an eager list built the same way as the other collection converters.
        return source.Select(t => t.ToRegisterTransaction()).ToList();
    }
}
