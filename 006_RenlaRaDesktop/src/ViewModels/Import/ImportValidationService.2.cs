using RenlaRa.Application.Import.DTOs;
using RenlaRa.Domain.Enums;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// Represents the result of an import validation check.
/// </summary>
public record ImportValidationResult
{
    /// <summary>Indicates if the validation passed (no critical errors).</summary>
    public bool IsValid { get; init; }

    /// <summary>Indicates if there are any warnings.</summary>
    public bool HasWarnings { get; init; }

    /// <summary>Indicates if there are any errors.</summary>
    public bool HasErrors { get; init; }

    /// <summary>Confidence score from 0-100 (higher = more confident in data quality).</summary>
    public int ConfidenceScore { get; init; }

    /// <summary>Confidence level text (High, Medium, Low).</summary>
    public string ConfidenceLevel { get; init; } = "Unknown";

    /// <summary>Action to take: Proceed, Review, or Block.</summary>
    public ImportAction RecommendedAction { get; init; }

    /// <summary>Warning count for display badge.</summary>
    public int WarningCount { get; init; }

    /// <summary>Error count for display badge.</summary>
    public int ErrorCount { get; init; }

    /// <summary>List of validation messages.</summary>
    public IReadOnlyList<ValidationMessage> Messages { get; init; } = [];

    /// <summary>Summary of detected issues.</summary>
    public ValidationDetails? Details { get; init; }

    /// <summary>Whether to suggest flipping signs based on balance validation.</summary>
    public bool SuggestFlipSigns { get; init; }

    /// <summary>Confidence in sign detection (0-100).</summary>
    public int SignDetectionConfidence { get; init; }
}

/// <summary>
/// Recommended action based on confidence score.
/// </summary>
public enum ImportAction
{
    /// <summary>Good confidence - proceed with import.</summary>
    Proceed,

    /// <summary>Needs review - prompt user but allow override.</summary>
    Review,

    /// <summary>Low confidence - block import until issues fixed.</summary>
    Block
}

/// <summary>
/// Validation message with severity and details.
/// </summary>
public record ValidationMessage
{
    /// <summary>Severity level of the message.</summary>
    public ValidationSeverity Severity { get; init; }

    /// <summary>Category of validation.</summary>
    public ValidationCategory Category { get; init; }

    /// <summary>User-friendly message.</summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>Additional details for debugging.</summary>
    public string? Details { get; init; }

    /// <summary>Numeric value associated with this message.</summary>
    public int? Value { get; init; }

    /// <summary>Expected value (for comparison messages).</summary>
    public int? ExpectedValue { get; init; }
}

/// <summary>
/// Severity levels for validation messages.
/// </summary>
public enum ValidationSeverity
{
    /// <summary>Informational - no action needed.</summary>
    Info,

    /// <summary>Warning - user should be aware.</summary>
    Warning,

    /// <summary>Error - critical issue requiring attention.</summary>
    Error
}

/// <summary>
/// Categories of validation checks.
/// </summary>
public enum ValidationCategory
{
    /// <summary>Header row detection issues.</summary>
    HeaderDetection,

    /// <summary>Date parsing problems (future dates, invalid formats).</summary>
    DateIssues,

    /// <summary>Amount sign issues (unexpected negatives/positives).</summary>
    AmountSigns,

    /// <summary>Missing or empty data.</summary>
    MissingData,

    /// <summary>Overall structural issues.</summary>
    Structure,

    /// <summary>Balance discrepancy between statement and imported transactions.</summary>
    BalanceMismatch
}

/// <summary>
/// Detailed breakdown of validation checks.
/// </summary>
public record ValidationDetails
{
    /// <summary>Future-dated transactions (after tomorrow).</summary>
    public int FutureDateCount { get; init; }

    /// <summary>Transactions with both positive and negative amounts in unexpected states.</summary>
    public int SignIssueCount { get; init; }

    /// <summary>Transactions with empty required fields.</summary>
    public int MissingDataCount { get; init; }

    /// <summary>Total transactions validated.</summary>
    public int TotalCount { get; init; }

    /// <summary>Expected date format detected.</summary>
    public string? DetectedDateFormat { get; init; }

    /// <summary>Whether file appears to be headerless.</summary>
    public bool IsLikelyHeaderless { get; init; }

    /// <summary>Account type for context.</summary>
    public AccountType? AccountType { get; init; }

    /// <summary>Whether total credits vs debits appear inverted.</summary>
    public bool BalanceInverted { get; init; }
}

/// <summary>
/// Service for validating import data and computing confidence scores.
/// </summary>
public static class ImportValidationService
{
    /// <summary>
    /// Validates import data and returns a confidence-scored result.
    /// </summary>
    public static ImportValidationResult Validate(
        IReadOnlyList<ImportPreviewRowViewModel> transactions,
        ImportFileInfo? fileInfo,
        bool flipSigns,
        AccountType? accountType)
    {
        // Messages are collected in check order. Details are rebuilt with "with", because the
        // record is immutable.
        var messages = new List<ValidationMessage>();
        var details = new ValidationDetails
        {
            TotalCount = transactions.Count,
            AccountType = accountType
        };

        // An empty list blocks the import with a score of 0. No other check runs, and
        // ConfidenceLevel keeps its default "Unknown".
        if (transactions.Count == 0)
        {
            // HasErrors is set, so the preview shows validation warnings for an empty file.
            return new ImportValidationResult
            {
                IsValid = false,
                HasWarnings = false,
                HasErrors = true,
                ConfidenceScore = 0,
                RecommendedAction = ImportAction.Block,
                Messages = [new ValidationMessage
                {
                    // A Structure error is also what CalculateConfidenceScore would penalize by
                    // 40, but this early return skips scoring.
                    Severity = ValidationSeverity.Error,
                    Category = ValidationCategory.Structure,
                    Message = "No transactions found in file"
                }],
                Details = details,
                SuggestFlipSigns = false,
                SignDetectionConfidence = 0
            };
        }

        // ==================== Check 1: Header Detection ====================
        if (fileInfo != null && fileInfo.HasHeader && !string.IsNullOrEmpty(fileInfo.HeaderHash))
        {
            // Headers detected - good indicator of proper parsing
            var headerPreview = fileInfo.HeaderHash.Length > 50 
                ? fileInfo.HeaderHash[..47] + "..." 
                : fileInfo.HeaderHash;
            
            // The hash text is capped at 50 characters: anything longer becomes its first 47
            // characters plus "...".
            messages.Add(new ValidationMessage
            {
                Severity = ValidationSeverity.Info,
                Category = ValidationCategory.HeaderDetection,
                Message = "Header row detected and analyzed",
                Details = headerPreview
            });
        }
        else if (fileInfo != null && !fileInfo.HasHeader)
        {
            // File may be headerless - could be correct for this bank
            details = details with { IsLikelyHeaderless = true };
            
            // Known headerless bank patterns
            if (IsKnownHeaderlessPayee(transactions) == false && transactions.Count > 0)
            {
                // The note is added only when some payee has two or more characters. Headerless
                // files still take the 10-point deduction either way.
                messages.Add(new ValidationMessage
                {
                    Severity = ValidationSeverity.Info,
                    Category = ValidationCategory.HeaderDetection,
                    Message = "File appears to be headerless (PDF or specific bank format)",
                    Details = "If your bank typically includes headers, check column mappings"
                });
            }
        }

        // ==================== Check 2: Future Date Detection ====================
        var tomorrow = DateTime.Today.AddDays(1);
        // Only dates strictly after tomorrow count, so a row dated tomorrow is not flagged here.
        var futureTransactions = transactions.Where(t => t.Date > tomorrow).ToList();

        if (futureTransactions.Count > 0)
        {
            details = details with { FutureDateCount = futureTransactions.Count };
            
            messages.Add(new ValidationMessage
            {
                Severity = ValidationSeverity.Warning,
                Category = ValidationCategory.DateIssues,
                Message = "Future-dated transactions detected",
                Details = $"{futureTransactions.Count} of {transactions.Count} transactions are dated after tomorrow",
                Value = futureTransactions.Count
            });
        }

        // ==================== Check 3: Sign Convention Analysis ====================
        var signIssues = AnalyzeSignConventions(transactions);
        
        if (signIssues.HasIssues)
        {
            details = details with { SignIssueCount = signIssues.IssueCount };
            
            messages.Add(new ValidationMessage
            {
                Severity = ValidationSeverity.Warning,
                Category = ValidationCategory.AmountSigns,
                Message = "Sign convention may need adjustment",
                Details = signIssues.Recommendation
            });
        }

        // ==================== Check 4: Balance Sanity ====================
        var balanceCheck = AnalyzeBalanceSanity(transactions);
        
        if (balanceCheck.IsInverted)
        {
            details = details with { BalanceInverted = true };
            
            messages.Add(new ValidationMessage
            {
                Severity = ValidationSeverity.Warning,
                Category = ValidationCategory.AmountSigns,
                Message = "Credits and debits appear swapped",
                Details = balanceCheck.Recommendation
            });
        }

        // ==================== Check 5: Missing Data ====================
        var missingPayee = transactions.Count(t => string.IsNullOrWhiteSpace(t.Payee));
        // A date equal to default(DateTime) is treated as missing.
        var missingDate = transactions.Count(t => t.Date == default);

        // Missing payees or dates cost 50 points, which alone drops the score to Review.
        if (missingPayee > 0 || missingDate > 0)
        {
            details = details with { MissingDataCount = missingPayee + missingDate };
            
            messages.Add(new ValidationMessage
            {
                Severity = ValidationSeverity.Error,
                Category = ValidationCategory.MissingData,
                Message = "Missing required transaction data",
                Details = $"{missingPayee} missing payees, {missingDate} missing dates"
            });
        }

        // ==================== Check 6: Balance Mismatch (Statement vs Imported) ====================
        if (fileInfo?.Metadata != null)
        {
            // The balance check needs statement metadata and returns null when either balance is
            // absent.
            var balanceMismatchResult = AnalyzeBalanceMismatch(transactions, fileInfo.Metadata, flipSigns);
            if (balanceMismatchResult != null)
            {
                messages.Add(balanceMismatchResult);
            }
        }

        // ==================== Calculate Confidence Score ====================
        var confidenceScore = CalculateConfidenceScore(messages, details);
        
        // Recommended action based on score
        var recommendedAction = confidenceScore switch
        {
            >= 80 => ImportAction.Proceed,
            >= 50 => ImportAction.Review,
            _ => ImportAction.Block
        };

        // These thresholds match the action: 80 and above is High/Proceed, 50 to 79 is
        // Medium/Review, and below 50 is Low/Block.
        var confidenceLevel = confidenceScore switch
        {
            >= 80 => "High",
            >= 50 => "Medium",
            _ => "Low"
        };

        // Count messages
        var warningCount = messages.Count(m => m.Severity == ValidationSeverity.Warning);
        var errorCount = messages.Count(m => m.Severity == ValidationSeverity.Error);

        // IsValid follows the score only. Errors still leave it valid when the score stays at 50
        // or above.
        return new ImportValidationResult
        {
            IsValid = recommendedAction != ImportAction.Block,
            HasWarnings = warningCount > 0,
            HasErrors = errorCount > 0,
            ConfidenceScore = confidenceScore,
            ConfidenceLevel = confidenceLevel,
            RecommendedAction = recommendedAction,
            WarningCount = warningCount,
            ErrorCount = errorCount,
            Messages = messages,
            Details = details,
            SuggestFlipSigns = signIssues.SuggestFlip,
            SignDetectionConfidence = signIssues.ConfidenceScore
        };
    }

    /// <summary>
    /// Determines if payee column is empty - characteristic of headerless files.
    /// </summary>
    private static bool IsKnownHeaderlessPayee(IReadOnlyList<ImportPreviewRowViewModel> transactions)
    {
        // Check if all payees are empty or trivially short
        return transactions.All(t => string.IsNullOrWhiteSpace(t.Payee) || t.Payee.Length < 2);
    }

    /// <summary>
    /// Analyzes transaction balance from imported data only.
    /// Note: Balance mismatch is checked separately in AnalyzeBalanceMismatch when file metadata is available.
    /// </summary>
    private static (bool IsInverted, string? Recommendation) AnalyzeBalanceSanity(
        IReadOnlyList<ImportPreviewRowViewModel> transactions)
    {
        // Balance mismatch check is handled separately in Validate method
        // with file metadata access for beginning/ending balance comparison.
        // This method returns false since mismatch requires statement metadata.
        return (false, null);
    }

    /// <summary>
    /// Validates that imported transaction balance matches statement beginning/ending balance change.
    /// </summary>
    private static ValidationMessage? AnalyzeBalanceMismatch(
        IReadOnlyList<ImportPreviewRowViewModel> transactions,
        ParsedFileMetadata metadata,
        bool flipSigns)
    {
        // If no statement balances available, skip this check
        if (!metadata.BeginningBalance.HasValue || !metadata.EndingBalance.HasValue)
            return null;

        // Both balances are known to have values here because of the check above.
        var beginBalance = metadata.BeginningBalance.Value;
        var endBalance = metadata.EndingBalance.Value;
        var expectedChange = endBalance - beginBalance;

        // Sum of imported credits
        var credits = transactions.Where(t => t.Amount > 0).Sum(t => t.Amount);

        // Sum of imported debits
        var debits = transactions.Where(t => t.Amount < 0).Sum(t => t.Amount);

        // Apply flip signs to debits if needed
        var actualChange = credits + debits;
        if (flipSigns)
        {
            actualChange = credits - debits; // Flip debits sign
        }

        // Calculate difference
        var difference = Math.Abs(expectedChange - actualChange);

        // Check if it's within tolerance (0.01) threshold
        if (Math.Abs(difference) < 0.01m)
        {
            // The tolerance is strict: a difference of exactly 0.01 is reported as a mismatch
            // here, while BalanceMatchesExpected accepts it.
            return new ValidationMessage
            {
                Severity = ValidationSeverity.Info,
                Category = ValidationCategory.BalanceMismatch,
                Message = "Transaction totals match statement balance",
                Details = $"Beginning: {beginBalance:C}, Ending: {endBalance:C}, Change: {expectedChange:C}"
            };
        }

        // Report discrepancy
        return new ValidationMessage
        {
            Severity = ValidationSeverity.Warning,
            Category = ValidationCategory.BalanceMismatch,
            Message = $"Balance mismatch detected: Expected change {expectedChange:C}, but imported transactions show {actualChange:C}",
            Details = $"Credits: {credits:C}, Debits: {debits:C}, Flip Signs: {flipSigns}. Difference: {difference:C}. Verify statement totals before importing."
        };
    }

    /// <summary>
    /// Calculates confidence score based on validation results.
    /// </summary>
    private static int CalculateConfidenceScore(
        IReadOnlyList<ValidationMessage> messages,
        ValidationDetails details)
    {
        // Every message is scored on its own, and the total is clamped to 0..100. Header info (+5)
        // plus future dates (-30) gives 75, which is Medium/Review.
        var score = 100; // Start at max

        foreach (var message in messages)
        {
            // Two messages in the same category each apply their penalty, for example -25 twice
            // for AmountSigns.
            switch (message.Category)
            {
                case ValidationCategory.HeaderDetection:
                    // Headers are good - boost confidence
                    if (message.Severity == ValidationSeverity.Info)
                        score += 5;
                    break;

                // The penalty also requires a recorded count, not just the message.
                case ValidationCategory.DateIssues:
                    // Future dates = likely timezone/year problems
                    if (details.FutureDateCount > 0)
                        score -= 30;
                    break;

                case ValidationCategory.AmountSigns:
                    // Sign issues = likely wrong parser or bank format
                    if (details.SignIssueCount > 0 || details.BalanceInverted)
                        score -= 25;
                    break;

                case ValidationCategory.MissingData:
                    // Missing data is critical
                    score -= 50;
                    break;

                case ValidationCategory.Structure:
                    // Structural issues are critical
                    score -= 40;
                    break;

                // A balance mismatch never changes the score or the recommended action.
                case ValidationCategory.BalanceMismatch:
                    // Balance mismatch is informational - import is valid regardless
                    break;
            }
        }

        // Extra deduction for headerless files (higher chance of parse errors)
        if (details.IsLikelyHeaderless)
            score -= 10;

        // Clamp to valid range
        return Math.Clamp(score, 0, 100);
    }

    /// <summary>
    /// Analyzes net balance to detect if credits/debits appear inverted.
    /// Returns whether signs should be flipped and confidence level.
    /// </summary>
    private static ( bool HasIssues, int IssueCount, string Recommendation, bool SuggestFlip, int ConfidenceScore) 
        AnalyzeSignConventions(IReadOnlyList<ImportPreviewRowViewModel> transactions)
    {
        // Credits are zero or positive and debits zero or negative.
        var credits = transactions.Where(t => t.Amount > 0).Sum(t => t.Amount);
        var debits = transactions.Where(t => t.Amount < 0).Sum(t => t.Amount);

        // The side with the larger magnitude is kept with its sign. Credits of 500 and debits of
        // -800 give net = -800.
        var net = Math.Abs(credits) > Math.Abs(debits) ? credits : debits;
        var netAbs = Math.Abs(net);

        // Check if one side dominates heavily (typical expense/income imbalance)
        var dominanceRatio = netAbs > 0 && Math.Max(Math.Abs(credits), Math.Abs(debits)) > 0
            ? netAbs / Math.Max(Math.Abs(credits), Math.Abs(debits))
            : 0;

        // Detect sign inversion: if net is positive but most transactions should be negative
        var isInverted = net > 0 && count(t => t.Amount < 0) > count(t => t.Amount > 0);

        return (
            isInverted,
            count(t => t.Amount > 0), // Same-sign count as proxy
            isInverted 
                ? $"Net is positive ({net:C}) - consider negating all transactions"
                : $"Net is negative ({net:C}) - healthy for typical spending",
            isInverted,
            (int)(dominanceRatio * 100)
        );

        // This local helper counts rows matching a predicate.
        int count(Func<ImportPreviewRowViewModel, bool> predicate) => transactions.Count(predicate);
    }
}
