using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// Validates import data to catch potential issues before committing.
/// </summary>
public static class ImportValidationService
{
    /// <summary>
    /// Validates the parsed transactions against the file metadata and business rules.
    /// Returns a result with success/failure status, errors, and warnings.
    /// </summary>
    public static ImportValidationResult Validate(
        IReadOnlyList<ImportPreviewRowViewModel> rows,
        ImportFileInfo? fileInfo,
        bool flipSigns = false,
        string? targetAccountType = null)
    {
        // The result gathers messages in the order the checks below run, and the UI lists them in
        // that order, so reordering the calls reorders what the user sees.
        var result = new ImportValidationResult();

        if (rows.Count == 0)
        {
            result.AddError("No transactions found in the file.");
            // This returns before CalculateConfidenceScore runs, so ConfidenceScore stays at its
            // default of 0 and ConfidenceLevel reads "Very Low" next to the single error.
            return result;
        }

        // 1. Validate balance reconciliation (critical check)
        ValidateBalanceReconciliation(rows, fileInfo, result, flipSigns);

        // 2. Validate statement period
        ValidateStatementPeriod(fileInfo, result);

        // 3. Validate transaction dates are within statement period
        ValidateTransactionDates(rows, fileInfo, result);

        // 4. Check for suspicious duplicates within file
        ValidateDuplicates(rows, result);

        // 5. Validate sign convention for account type (with awareness of charge/payment types)
        ValidateSignConvention(rows, fileInfo, targetAccountType, result);

        // 6. Validate amounts are reasonable
        ValidateAmounts(rows, result);

        // Calculate overall confidence score
        result.CalculateConfidenceScore();

        return result;
    }

    /// <summary>
    /// Verifies that: Beginning Balance + Sum of Transactions = Ending Balance
    /// </summary>
    private static void ValidateBalanceReconciliation(
        IReadOnlyList<ImportPreviewRowViewModel> rows,
        ImportFileInfo? fileInfo,
        ImportValidationResult result,
        bool flipSigns)
    {
        // Need both beginning and ending balances to validate
        if (fileInfo?.Metadata?.BeginningBalance == null ||
            fileInfo?.Metadata?.EndingBalance == null)
        {
            // BalanceReconciliationPassed is left null here, which CalculateConfidenceScore treats
            // as "unknown" and charges 10 points for, not 40.
            result.AddInfo("Balance reconciliation skipped - beginning/ending balance not available.");
            return;
        }

        var beginningBalance = fileInfo.Metadata.BeginningBalance.Value;
        var expectedEndingBalance = fileInfo.Metadata.EndingBalance.Value;

        // Calculate expected ending balance from transactions
        var rowList = rows.ToList();
        var duplicateCount = rowList.Count(r => r.Status == ImportRowStatus.Duplicate);
        // The sum includes rows marked Duplicate, because the statement balances count every
        // printed line; dropping them here would break reconciliation on files that really contain
        // repeats.
        var transactionSum = rowList.Sum(r => r.Amount);

        // When FlipSigns is enabled, negate the transaction sum to match original parsed values
        // This reverses any sign flip applied by NormalizeSignConvention
        var effectiveSum = flipSigns ? -transactionSum : transactionSum;

        // The rows hold amounts after any sign flip, so the sum is negated back to the statement's
        // own convention. Example: beginning 500.00, flipped rows summing to -200.00, flipSigns
        // true, so effectiveSum is 200.00 and the calculated end is 700.00.
        var calculatedEndingBalance = beginningBalance + effectiveSum;

        // Allow a $0.02 tolerance for rounding
        var difference = Math.Abs(calculatedEndingBalance - expectedEndingBalance);

        // Both log lines are written on every run, pass or fail, so the inputs to the comparison
        // can be seen in the log.
        Serilog.Log.Information(
            "[BalanceValidation] Rows: {RowCount} total ({DuplicateCount} duplicates), " + 
            "FlipSigns: {FlipSigns}",
            rowList.Count, duplicateCount, flipSigns);
        
        Serilog.Log.Information(
            "[BalanceValidation] Beginning: {Beginning:C}, Sum: {Sum:C}, EffectiveSum: {EffectiveSum:C}, " +
            "Calculated End: {CalculatedEnd:C}, Expected End: {ExpectedEnd:C}, Diff: {Diff:C}",
            beginningBalance, transactionSum, effectiveSum, calculatedEndingBalance, expectedEndingBalance, difference);

        // Log all row amounts when there's a mismatch to help diagnose missing transactions
        if (difference > 0.02m)
        {
            Serilog.Log.Warning(
                "[BalanceValidation] MISMATCH detected - listing all {Count} row amounts:",
                rowList.Count);
            
            foreach (var row in rowList)
            {
                // Payee is cut to its first 30 characters, and a null payee is logged as null
                // without being indexed.
                Serilog.Log.Debug(
                    "[BalanceValidation] Row {RowNum}: {Date:d} {Payee} {Amount:C} (Status: {Status})",
                    row.RowNumber, row.Date, row.Payee?.Substring(0, Math.Min(30, row.Payee?.Length ?? 0)), 
                    row.Amount, row.Status);
            }
        }

        // There are three bands on the absolute difference: up to 0.02 passes, above 0.02 up to
        // 1.00 is a warning, and above 1.00 is an error. The 0.02 here must match the logging
        // threshold above.
        if (difference <= 0.02m)
        {
            // Perfect reconciliation
            result.AddSuccess($"Balance reconciliation passed ({rowList.Count} transactions, including {duplicateCount} duplicate(s)).");
            // Duplicates are reported in the success text because they were counted in the sum,
            // not skipped.
            result.BalanceReconciliationPassed = true;
        }
        else if (difference <= 1.00m)
        {
            // Minor rounding error
            result.AddWarning($"Balance reconciliation has minor discrepancy (${difference:F2}). May indicate rounding or a missed transaction. ({rowList.Count} transactions counted, {duplicateCount} duplicate(s))");
            result.BalanceReconciliationPassed = false;
        }
        else
        {
            // Significant mismatch - likely missing or incorrectly parsed transactions
            result.AddError(
                $"Balance reconciliation failed. Expected ending balance: ${expectedEndingBalance:F2}, " +
                $"Calculated: ${calculatedEndingBalance:F2} (Beginning ${beginningBalance:F2} + ${effectiveSum:F2}), " +
                $"Difference: ${difference:F2}. Counted {rowList.Count} transactions ({duplicateCount} duplicate(s)). " +
                "This may indicate missing transactions, OCR errors, or incorrect sign convention.");
            result.BalanceReconciliationPassed = false;
            // BalanceDifference is set only in the error band, so the extra 20-point deduction for
            // differences over 100 can apply only after a hard failure.
            result.BalanceDifference = difference;
        }
    }

    /// <summary>
    /// Validates that the statement period dates are reasonable.
    /// </summary>
    private static void ValidateStatementPeriod(
        ImportFileInfo? fileInfo,
        ImportValidationResult result)
    {
        if (fileInfo?.Metadata?.StartDate == null || fileInfo?.Metadata?.EndDate == null)
        {
            result.AddInfo("Statement period validation skipped - dates not available.");
            return;
        }

        var start = fileInfo.Metadata.StartDate.Value;
        var end = fileInfo.Metadata.EndDate.Value;
        // DateTime.Today uses the local clock, so "future" depends on the machine's time zone.
        var today = DateOnly.FromDateTime(DateTime.Today);

        // Check for future dates (common OCR/parsing error)
        if (end > today)
        {
            result.AddWarning(
                $"Statement end date ({end:MMM d, yyyy}) is in the future. " +
                "This may indicate a year parsing error.");
            result.HasFutureStatementDate = true;
        }

        // Check start before end
        if (start > end)
        {
            result.AddError(
                $"Statement start date ({start:MMM d, yyyy}) is after end date ({end:MMM d, yyyy}). " +
                "Dates may be swapped or incorrectly parsed.");
        }

        // Check reasonable period duration
        var durationDays = end.DayNumber - start.DayNumber;
        // A negative duration also triggered the start-after-end error above, so swapped dates
        // produce two errors and lose 20 points.
        if (durationDays < 0)
        {
            result.AddError("Invalid statement period - negative duration.");
        }
        else if (durationDays == 0)
        {
            result.AddWarning("Statement period is a single day. This is unusual for bank statements.");
        }
        else if (durationDays > 0 && durationDays < 7)
        {
            result.AddInfo($"Statement period is {durationDays} days. This appears to be a partial or weekly statement.");
        }
        else if (durationDays >= 7 && durationDays <= 35)
        {
            result.AddSuccess($"Statement period is {durationDays} days - appears to be a standard monthly statement.");
        }
        else if (durationDays > 35 && durationDays <= 95)
        {
            result.AddWarning($"Statement period is {durationDays} days. This may be a quarterly statement or multiple months combined.");
        }
        else if (durationDays > 95)
        {
            // Integer division truncates before formatting. For example, 120 days shows as 4
            // months, and 100 days shows as 3.
            result.AddWarning($"Statement period is {durationDays} days ({durationDays / 30:F0} months). This is unusually long - verify the dates are correct.");
        }

        // Check if statement is old (more than 2 years)
        var daysSinceEnd = today.DayNumber - end.DayNumber;
        // The limit is 730 days, roughly two years. The message divides by 365.0, so 800 days
        // shows as "2.2 years".
        if (daysSinceEnd > 730)
        {
            result.AddInfo($"This statement is from {daysSinceEnd / 365.0:F1} years ago. Older statements may have already been imported.");
        }
    }

    /// <summary>
    /// Validates that transaction dates are within the stated statement period.
    /// </summary>
    private static void ValidateTransactionDates(
        IReadOnlyList<ImportPreviewRowViewModel> rows,
        ImportFileInfo? fileInfo,
        ImportValidationResult result)
    {
        var today = DateTime.Today;

        // Check for future transaction dates (suspicious)
        var futureDateRows = rows.Count(r => r.Date > today.AddDays(1)); // Allow 1 day buffer for timezone issues
        if (futureDateRows > 0)
        {
            result.AddWarning(
                $"{futureDateRows} transaction(s) have dates in the future. " +
                "This typically indicates a year parsing error from the PDF.");
            // Each future-dated row later costs 5 points, up to 30. The warning itself also costs
            // 3 more.
            result.FutureDateCount = futureDateRows;
        }

        // Check dates are within statement period (with some tolerance)
        if (fileInfo?.Metadata?.StartDate != null && fileInfo?.Metadata?.EndDate != null)
        {
            // Allow 3-day buffer for transactions that might be slightly outside
            var bufferStart = fileInfo.Metadata.StartDate.Value.ToDateTime(TimeOnly.MinValue).AddDays(-3);
            // Both bounds are at midnight. The end bound is midnight three days after EndDate, so
            // a row at a later hour on that third day falls outside.
            var bufferEnd = fileInfo.Metadata.EndDate.Value.ToDateTime(TimeOnly.MinValue).AddDays(3);

            var outsidePeriodRows = rows.Count(r => 
                r.Date < bufferStart || r.Date > bufferEnd);

            if (outsidePeriodRows > 0)
            {
                result.AddWarning(
                    $"{outsidePeriodRows} transaction(s) fall outside the statement period " +
                    $"(with 3-day buffer). Dates may have been corrected or may still need review.");
            }
        }

        // Check for date ordering issues (not necessarily problems, but informative)
        var outOfOrderCount = 0;
        for (int i = 1; i < rows.Count; i++)
        {
            // A row counts only if it is more than one day earlier than the row before it. Ties
            // and one-day steps back are not counted, and rows are compared in file order.
            if (rows[i].Date < rows[i - 1].Date.AddDays(-1))
            {
                outOfOrderCount++;
            }
        }

        // More than 20% of the row count is needed. With 10 rows, 3 out-of-order rows are needed,
        // since 2 is not more than 2.0.
        if (outOfOrderCount > rows.Count * 0.2) // More than 20% out of order
        {
            result.AddInfo($"{outOfOrderCount} transactions appear out of chronological order. " +
                          "This may be normal depending on the bank's sorting.");
        }
    }

    /// <summary>
    /// Checks for potential duplicates within the imported file.
    /// </summary>
    private static void ValidateDuplicates(
        IReadOnlyList<ImportPreviewRowViewModel> rows,
        ImportValidationResult result)
    {
        // Check for exact duplicates (same date, amount, payee)
        var potentialDuplicates = rows
            .GroupBy(r => new { r.Date, r.Amount, Payee = r.Payee?.Trim().ToUpperInvariant() })
            .Where(g => g.Count() > 1)
            .ToList();

        if (potentialDuplicates.Count > 0)
        {
            // Each group contributes its size minus one. Three identical rows count as 2
            // duplicates, not 3.
            var totalDuplicates = potentialDuplicates.Sum(g => g.Count() - 1);
            result.AddInfo(
                $"{totalDuplicates} potential duplicate transaction(s) detected " +
                "(same date, amount, and payee). These may be valid recurring charges or parsing errors.");
            result.PotentialDuplicateCount = totalDuplicates;
        }
    }

    /// <summary>
    /// Validates that transactions follow the expected sign convention for the account type.
    /// </summary>
    private static void ValidateSignConvention(
        IReadOnlyList<ImportPreviewRowViewModel> rows,
        ImportFileInfo? fileInfo,
        string? targetAccountType,
        ImportValidationResult result)
    {
        if (rows.Count == 0)
            return;

        var positiveCount = rows.Count(r => r.Amount > 0);
        var negativeCount = rows.Count(r => r.Amount < 0);
        var totalPositive = rows.Where(r => r.Amount > 0).Sum(r => r.Amount);
        var totalNegative = rows.Where(r => r.Amount < 0).Sum(r => r.Amount);

        // Determine account nature
        var accountType = fileInfo?.DetectedAccountType?.ToUpperInvariant() ?? "";
        // A caller-supplied account type overrides the detected one, even if the two disagree.
        var selectedAccountType = !string.IsNullOrEmpty(targetAccountType) 
            ? targetAccountType.ToUpperInvariant() 
            : accountType;

        // These are plain substring matches, so a type can satisfy both this and isBanking (for
        // example one containing both "CREDIT" and "CASH"). In that case both blocks below run.
        var isCreditCard = selectedAccountType.Contains("CREDIT") || 
                          selectedAccountType.Contains("CARD") ||
                          selectedAccountType.Contains("LINEOFCREDIT");
        
        var isBanking = selectedAccountType.Contains("CHECK") || 
                       selectedAccountType.Contains("SAVING") ||
                       selectedAccountType.Contains("BANK") ||
                       selectedAccountType.Contains("MONEY") ||
                       selectedAccountType.Contains("CASH");

        // Analyze transaction types for context
        var analysis = AnalyzeTransactionTypes(rows);
        
        // Log diagnostic info
        Serilog.Log.Debug(
            "[SignConvention] Account type: '{AccountType}', IsCreditCard: {IsCreditCard}, IsBanking: {IsBanking}",
            selectedAccountType, isCreditCard, isBanking);
        Serilog.Log.Debug(
            "[SignConvention] Positive: {Positive}, Negative: {Negative}, Total+: {TotalPos:C}, Total-: {TotalNeg:C}",
            positiveCount, negativeCount, totalPositive, totalNegative);
        Serilog.Log.Debug(
            "[SignConvention] Transaction type analysis: {Analysis}", analysis);

        // === CREDIT CARD VALIDATION ===
        // For credit cards: charges/purchases should be NEGATIVE (increasing debt), 
        // payments/credits should be POSITIVE (decreasing debt)
        if (isCreditCard)
        {
            // Check if charges/purchases are incorrectly positive
            if (analysis.ChargesPositive > analysis.ChargesNegative && analysis.ChargesPositive > 2)
            {
                // The charge check needs more than 2 positive charges. Otherwise the overall count
                // check fires only when positives exceed three times the negatives and there are
                // more than 5 of them. For example, 16 positive against 5 negative fires.
                result.AddWarning(
                    "Credit card charges appear as positive amounts. " +
                    "For credit cards, charges should be negative (increasing debt). " +
                    "Consider enabling 'Flip Signs'.");
                result.SuggestFlipSigns = true;
                result.SignDetectionConfidence = 85;
            }
            // Check for mostly positive amounts (suspicious for credit cards)
            else if (positiveCount > negativeCount * 3 && positiveCount > 5)
            {
                result.AddWarning(
                    $"Most credit card transactions are positive ({positiveCount} vs {negativeCount} negative). " +
                    "Credit cards typically have more charges (negative) than payments. " +
                    "Consider enabling 'Flip Signs'.");
                result.SuggestFlipSigns = true;
                result.SignDetectionConfidence = 75;
            }
        }

        // === BANKING ACCOUNT VALIDATION ===
        // For checking/savings: withdrawals/debits should be NEGATIVE,
        // deposits/credits should be POSITIVE
        if (isBanking || (!isCreditCard && !isBanking))
        {
            // Check if debits are incorrectly positive
            if (analysis.DebitsPositive > analysis.DebitsNegative && analysis.DebitsPositive > 2)
            {
                // This block also runs when the type matched neither group, so an unknown or empty
                // account type is held to the bank convention.
                result.AddWarning(
                    "Debit/withdrawal transactions appear as positive amounts. " +
                    "For bank accounts, withdrawals should be negative. " +
                    "Consider enabling 'Flip Signs'.");
                result.SuggestFlipSigns = true;
                // Later checks assign SignDetectionConfidence again rather than keeping the
                // highest value, so the final value is whichever check wrote last.
                result.SignDetectionConfidence = 85;
            }
            // Check if credits are incorrectly negative  
            else if (analysis.CreditsNegative > analysis.CreditsPositive && analysis.CreditsNegative > 2)
            {
                result.AddWarning(
                    "Credit/deposit transactions appear as negative amounts. " +
                    "For bank accounts, deposits should be positive. " +
                    "Consider enabling 'Flip Signs'.");
                result.SuggestFlipSigns = true;
                result.SignDetectionConfidence = 85;
            }
        }

        // === RUNNING BALANCE VALIDATION ===
        // If beginning balance is known, simulate running balance with proper sign handling
        if (fileInfo?.Metadata?.BeginningBalance != null)
        {
            var beginningBalance = fileInfo.Metadata.BeginningBalance.Value;
            
            // Calculate running balance assuming standard bank convention (debits negative)
            // and check if it would make sense for the account type
            var runningBalance = beginningBalance;
            var wouldGoNegative = false;
            var lowestBalance = beginningBalance;

            // The balance is walked in date order, not file order. OrderBy is stable, so rows on
            // the same date keep their file order.
            foreach (var row in rows.OrderBy(r => r.Date))
            {
                runningBalance += row.Amount;
                if (runningBalance < lowestBalance)
                    lowestBalance = runningBalance;
                
                // Check if negative balance would be unrealistic (< -$1000 for most accounts)
                if (runningBalance < -1000)
                    wouldGoNegative = true;
            }

            // If the math is fundamentally broken (extremely negative balance)
            // and the beginning balance was positive, sign convention is likely wrong
            if (wouldGoNegative && beginningBalance > 0 && !isCreditCard)
            {
                if (beginningBalance > 0)
                {
                    // Log the running balance calculation for debugging
                    Serilog.Log.Warning(
                        "[SignConvention] Running balance would go to ${0:F2}. " +
                        "This suggests sign convention issue for account with opening balance ${1:F2}",
                        lowestBalance, beginningBalance);
                    
                    result.AddWarning(
                        $"Running balance would go to ${lowestBalance:F2}. " +
                        "If this account shouldn't have a large negative balance, try enabling 'Flip Signs'.");
                    result.SuggestFlipSigns = true;
                    // This can lower a confidence of 85 set by an earlier check to 70.
                    result.SignDetectionConfidence = 70;
                }
            }
        }

        // === HEURISTIC: Mostly positive with large debit amounts ===
        // If most transactions are positive and total positive is much larger than 
        // what you'd expect for a checking/credit card account
        if (positiveCount > rows.Count * 0.8 && totalPositive > 1000 && !isCreditCard)
        {
            // This might be correct for deposit-heavy accounts, but worth noting
            result.AddInfo(
                "Most transactions are positive (deposits/credits). " +
                "If this is a checking account with many withdrawals, consider enabling 'Flip Signs'.");
            // This overwrites any earlier sign confidence with 50, and does so without setting
            // SuggestFlipSigns.
            result.SignDetectionConfidence = 50;
        }
    }

    /// <summary>
    /// Analyzes transaction types to help determine correct sign convention.
    /// </summary>
    private static TransactionTypeAnalysis AnalyzeTransactionTypes(IReadOnlyList<ImportPreviewRowViewModel> rows)
    {
        var analysis = new TransactionTypeAnalysis();

        foreach (var row in rows)
        {
            // Both strings are compared in upper case, so the keyword lists must stay upper case.
            var payeeUpper = (row.Payee ?? "").ToUpperInvariant();
            var typeHint = (row.TransactionType ?? "").ToUpperInvariant();
            // A zero amount is counted on the negative side of whichever bucket it falls into.
            var isPositive = row.Amount > 0;

            // Categorize by transaction type hints first, then by payee patterns
            if (typeHint.Contains("DEBIT") || typeHint.Contains("WITHDRAWAL") || 
                typeHint.Contains("CHECK") || typeHint.Contains("ATM") ||
                typeHint.Contains("POS") || typeHint.Contains("ACH DEBIT"))
            {
                if (isPositive) analysis.DebitsPositive++;
                else analysis.DebitsNegative++;
            }
            else if (typeHint.Contains("CREDIT") || typeHint.Contains("DEPOSIT") ||
                    typeHint.Contains("DIRECT DEP") || typeHint.Contains("ACH CREDIT") ||
                    typeHint.Contains("INTEREST"))
            {
                if (isPositive) analysis.CreditsPositive++;
                else analysis.CreditsNegative++;
            }
            else if (typeHint.Contains("PURCHASE") || typeHint.Contains("CHARGE") || 
                    typeHint.Contains("SALE") || payeeUpper.Contains("PURCHASE") ||
                    payeeUpper.Contains("AMAZON") || payeeUpper.Contains("WALMART") ||
                    payeeUpper.Contains("TARGET") || payeeUpper.Contains("COSTCO"))
            {
                if (isPositive) analysis.ChargesPositive++;
                else analysis.ChargesNegative++;
            }
            else if (typeHint.Contains("PAYMENT") || typeHint.Contains("AUTOPAY") ||
                    typeHint.Contains("THANK YOU") || payeeUpper.Contains("PAYMENT") ||
                    payeeUpper.Contains("THANK YOU"))
            {
                if (isPositive) analysis.PaymentsPositive++;
                else analysis.PaymentsNegative++;
            }
        }

        return analysis;
    }

    /// <summary>
    /// Container for transaction type analysis.
    /// </summary>
    private class TransactionTypeAnalysis
    {
        public int DebitsPositive { get; set; }
        public int DebitsNegative { get; set; }
        public int CreditsPositive { get; set; }
        public int CreditsNegative { get; set; }
        public int ChargesPositive { get; set; }
        public int ChargesNegative { get; set; }
        public int PaymentsPositive { get; set; }
        public int PaymentsNegative { get; set; }

        public override string ToString()
        {
            return $"Debits(+{DebitsPositive}/-{DebitsNegative}), Credits(+{CreditsPositive}/-{CreditsNegative}), " +
                   $"Charges(+{ChargesPositive}/-{ChargesNegative}), Payments(+{PaymentsPositive}/-{PaymentsNegative})";
        }
    }

    /// <summary>
    /// Validates that transaction amounts are reasonable.
    /// </summary>
    private static void ValidateAmounts(
        IReadOnlyList<ImportPreviewRowViewModel> rows,
        ImportValidationResult result)
    {
        // Check for unusually large amounts (possible OCR misread)
        var largeThreshold = 1_000_000m;
        var largeAmounts = rows.Where(r => Math.Abs(r.Amount) > largeThreshold).ToList();
        if (largeAmounts.Count > 0)
        {
            result.AddWarning(
                $"{largeAmounts.Count} transaction(s) exceed ${largeThreshold:N0}. " +
                $"Verify these amounts are correct (may be OCR errors).");
        }

        // Check for zero amounts
        var zeroAmounts = rows.Count(r => r.Amount == 0);
        if (zeroAmounts > 0)
        {
            result.AddInfo($"{zeroAmounts} transaction(s) have zero amount. These may be informational entries or parsing errors.");
        }

        // Check for suspiciously round amounts (possible parsing of total instead of individual)
        var suspiciousCount = rows.Count(r => 
            Math.Abs(r.Amount) >= 100 && 
            Math.Abs(r.Amount) % 100 == 0 && 
            Math.Abs(r.Amount) >= 1000);
        
        // This needs more than half the rows and more than 10 rows. With 12 rows, 7 round amounts
        // are needed.
        if (suspiciousCount > rows.Count * 0.5 && rows.Count > 10)
        {
            result.AddInfo(
                "Many transactions are round numbers divisible by 100. " +
                "This may be normal, or could indicate decimal point parsing issues.");
        }
    }
}

/// <summary>
/// Result of import validation with confidence scoring.
/// </summary>
public class ImportValidationResult
{
    /// <summary>
    /// Messages are kept in insertion order, and the score counts them by severity, so every
    /// AddError or AddWarning call lowers the score.
    /// </summary>
    private readonly List<ValidationMessage> _messages = new();

    public IReadOnlyList<ValidationMessage> Messages => _messages;
    public bool? BalanceReconciliationPassed { get; set; }
    public decimal? BalanceDifference { get; set; }
    public int FutureDateCount { get; set; }
    public int PotentialDuplicateCount { get; set; }
    public bool HasFutureStatementDate { get; set; }
    public bool SuggestFlipSigns { get; set; }
    public int SignDetectionConfidence { get; set; }
    public int ConfidenceScore { get; private set; }
    /// <summary>
    /// Example bands: 90 and above is High, 70 to 89 is Medium, 50 to 69 is Low.
    /// </summary>
    public string ConfidenceLevel => ConfidenceScore switch
    {
        >= 90 => "High",
        >= 70 => "Medium",
        >= 50 => "Low",
        _ => "Very Low"
    };

    public bool HasErrors => _messages.Any(m => m.Severity == ImportValidationSeverity.Error);
    public bool HasWarnings => _messages.Any(m => m.Severity == ImportValidationSeverity.Warning);

    public IEnumerable<string> Errors => _messages
        .Where(m => m.Severity == ImportValidationSeverity.Error)
        .Select(m => m.Message);

    public IEnumerable<string> Warnings => _messages
        .Where(m => m.Severity == ImportValidationSeverity.Warning)
        .Select(m => m.Message);

    public void AddError(string message)
    {
        _messages.Add(new ValidationMessage(ImportValidationSeverity.Error, message));
    }

    public void AddWarning(string message)
    {
        _messages.Add(new ValidationMessage(ImportValidationSeverity.Warning, message));
    }

    public void AddInfo(string message)
    {
        _messages.Add(new ValidationMessage(ImportValidationSeverity.Info, message));
    }

    public void AddSuccess(string message)
    {
        _messages.Add(new ValidationMessage(ImportValidationSeverity.Success, message));
    }

    /// <summary>
    /// Calculates a confidence score based on validation results.
    /// </summary>
    public void CalculateConfidenceScore()
    {
        // Example: a failed reconciliation off by 150 loses 60, its error message loses 10 more,
        // and one other warning loses 3, which gives 27, or "Very Low". The reconciliation failure
        // is counted both through the flag and through its own message.
        var score = 100;

        // Deduct for balance reconciliation failure (most important check)
        if (BalanceReconciliationPassed == false)
        {
            score -= 40;
            // A null BalanceDifference compares as false here, so a warning-band mismatch loses
            // only the base 40.
            if (BalanceDifference > 100) score -= 20; // Larger differences = lower confidence
        }
        else if (BalanceReconciliationPassed == null)
        {
            score -= 10; // Unknown reconciliation
        }

        // Deduct for future dates
        if (FutureDateCount > 0)
        {
            // 5 points per future-dated row, capped at 30, so 6 or more rows cost the full 30.
            score -= Math.Min(30, FutureDateCount * 5);
        }

        // Deduct for statement with future end date
        if (HasFutureStatementDate)
        {
            score -= 20;
        }

        // Deduct for errors
        var errorCount = _messages.Count(m => m.Severity == ImportValidationSeverity.Error);
        score -= errorCount * 10;

        // Deduct for warnings
        var warningCount = _messages.Count(m => m.Severity == ImportValidationSeverity.Warning);
        score -= warningCount * 3;

        // The score is clamped to 0 to 100. Info and Success messages never change it.
        ConfidenceScore = Math.Max(0, Math.Min(100, score));
    }
}
