/*
 * Checks an already processed statement for balance arithmetic, out-of-range dates, possible
 * duplicates and unusual amounts. Validate runs the four public checks in a fixed sequence and
 * sorts their findings into errors, which decide validity, and warnings, which do not. The public
 * checks can also be called on their own, and none keeps state between calls. As written,
 * DetectAnomalies emits only Warning and Info flags, so errors come from a failed processing
 * result or a balance mismatch that could be checked.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.StatementProcessing.Interfaces;
using RenlaRa.Application.StatementProcessing.Models;

namespace RenlaRa.Application.StatementProcessing.Services;

/// <summary>
/// Default implementation of IStatementValidator.
/// Validates imported data for balance math and other integrity checks.
/// </summary>
public class StatementValidatorService : IStatementValidator
{
    /// <summary>
    /// Default threshold for flagging unusually large amounts.
    /// Transactions above this amount are flagged for review.
    /// </summary>
    private static readonly decimal DefaultLargeAmountThreshold = 10000m;

    /// <summary>
    /// Used only to trace outcomes; nothing logged feeds back into the results.
    /// </summary>
    private readonly ILogger<StatementValidatorService> _logger;

    public StatementValidatorService(ILogger<StatementValidatorService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Combines the four checks into one result, which is valid exactly when no error was
    /// collected, whatever the number of warnings.
    /// </summary>
    public StatementValidationResult Validate(StatementProcessingResult result)
    {
        // A failed processing result stops here, so no balance, date, duplicate or anomaly check
        // runs on it.
        if (!result.Success)
        {
            return StatementValidationResult.Invalid(
                [$"Statement processing failed: {result.ErrorMessage}"]);
        }

        var errors = new List<string>();
        var warnings = new List<string>();

        // Step 1: Validate balance math
        var balanceValidation = ValidateBalance(
            result.Metadata.BeginningBalance,
            result.Metadata.EndingBalance,
            result.Transactions);

        // Passed is false in two cases: a balance check that could not run, which is only a
        // warning, and a real mismatch, which is an error.
        if (!balanceValidation.Passed)
        {
            if (!balanceValidation.CouldValidate)
            {
                warnings.Add(balanceValidation.Warning ?? "Could not validate balance math");
            }
            else
            {
                errors.Add(balanceValidation.Warning ?? "Balance validation failed");
            }
        }

        // Step 2: Validate date range
        var dateRangeIssues = ValidateDateRange(
            result.Transactions,
            result.Metadata.StatementStartDate,
            result.Metadata.StatementEndDate);

        // Out-of-range dates never make a statement invalid; each one becomes a warning.
        foreach (var issue in dateRangeIssues)
        {
            warnings.Add(issue.Description);
        }

        // Step 3: Detect duplicates
        var duplicates = DetectDuplicates(result.Transactions);

        // Each duplicate group, not each row, adds one warning.
        foreach (var dup in duplicates)
        {
            warnings.Add($"Potential duplicate transactions on {dup.Date:d}: {dup.Reason}");
        }

        // Step 4: Detect anomalies
        var anomalies = DetectAnomalies(result.Transactions, result.Metadata.AccountType);

        // Info anomalies go into neither list. They only reach the caller through the anomalies
        // collection of the result.
        foreach (var anomaly in anomalies.Where(a => a.Severity == AnomalySeverity.Error))
        {
            errors.Add(anomaly.Description);
        }

        foreach (var anomaly in anomalies.Where(a => a.Severity == AnomalySeverity.Warning))
        {
            warnings.Add(anomaly.Description);
        }

        // Build final result
        var isValid = errors.Count == 0;

        // Duplicates are also counted within the warnings total, so the duplicate figure here is
        // not extra to it.
        _logger.LogInformation(
            "Validation complete: {Valid}, {Errors} errors, {Warnings} warnings, {Duplicates} potential duplicates",
            isValid ? "PASSED" : "FAILED",
            errors.Count,
            warnings.Count,
            duplicates.Count);

        // A valid result carries the warnings, duplicates, anomalies and date issues found on this
        // path too; only errors decide validity.
        if (isValid)
        {
            return StatementValidationResult.Valid(
                balanceValidation: balanceValidation) with
            {
                PotentialDuplicates = duplicates,
                Anomalies = anomalies,
                DateRangeIssues = dateRangeIssues,
                Warnings = warnings
            };
        }

        return StatementValidationResult.Invalid(
            errors: errors,
            warnings: warnings,
            balanceValidation: balanceValidation,
            duplicates: duplicates,
            anomalies: anomalies,
            dateIssues: dateRangeIssues);
    }

    /// <summary>
    /// The tolerance is the larger of a percentage of the ending balance and a fixed amount. For
    /// example, beginning 1000.00 and transactions summing -250.50 give a calculated ending balance
    /// of 749.50. With a stated ending balance of 760.00 the difference is 10.50, while the
    /// tolerance is max(7.60, 1.00) = 7.60, so the check fails.
    /// </summary>
    public BalanceValidationResult ValidateBalance(
        decimal? beginningBalance,
        decimal? endingBalance,
        IReadOnlyList<StatementTransaction> transactions,
        decimal tolerancePercent = 0.01m, // 1% default
        decimal toleranceAbsolute = 1.00m) // $1.00 default
    {
        // Without both balances there is nothing to compare, so Validate records this as a
        // warning, not an error.
        if (!beginningBalance.HasValue || !endingBalance.HasValue)
        {
            _logger.LogDebug("Cannot validate balance - missing beginning or ending balance");
            return BalanceValidationResult.CannotValidate(
                "Missing beginning or ending balance");
        }

        // An empty list also counts as not checkable, even if the beginning and ending balances
        // are equal.
        if (transactions.Count == 0)
        {
            return BalanceValidationResult.CannotValidate(
                "No transactions to validate");
        }

        // Sum all valid transactions
        var transactionSum = transactions
            .Where(t => t.IsValid)
            .Sum(t => t.Amount);

        // Rows that are not valid are left out of the sum, and signed amounts are added as they
        // are.
        var calculatedEndingBalance = beginningBalance.Value + transactionSum;
        var actualEndingBalance = endingBalance.Value;

        // Calculate difference
        var difference = Math.Abs(calculatedEndingBalance - actualEndingBalance);

        // Calculate tolerance (use larger of percent or absolute)
        var percentTolerance = Math.Abs(actualEndingBalance) * tolerancePercent;
        // When the ending balance is zero, the percentage part is zero and the fixed amount alone
        // applies.
        var tolerance = Math.Max(percentTolerance, toleranceAbsolute);

        // The boundary is inclusive, so a difference exactly equal to the tolerance passes.
        if (difference <= tolerance)
        {
            _logger.LogDebug(
                "Balance validation PASSED: {Beginning} + {Sum} = {Calculated} ≈ {Actual} (diff: {Diff})",
                beginningBalance, transactionSum, calculatedEndingBalance, actualEndingBalance, difference);

            return BalanceValidationResult.Pass(
                beginningBalance.Value,
                actualEndingBalance,
                calculatedEndingBalance,
                tolerance);
        }

        // This text replaces the default message that Fail would otherwise build, and the currency
        // format follows the current culture.
        var warning = $"Balance mismatch: {beginningBalance:C} + transactions ({transactionSum:C}) = {calculatedEndingBalance:C}, " +
                      $"but ending balance is {actualEndingBalance:C}. Difference: {difference:C}";

        _logger.LogWarning(
            "Balance validation FAILED: {Beginning} + {Sum} = {Calculated}, but ending is {Actual} (diff: {Diff})",
            beginningBalance, transactionSum, calculatedEndingBalance, actualEndingBalance, difference);

        return BalanceValidationResult.Fail(
            beginningBalance.Value,
            actualEndingBalance,
            calculatedEndingBalance,
            tolerance,
            warning);
    }

    /// <summary>
    /// Groups valid rows by exact date and absolute amount, so a 50.00 debit and a 50.00 credit on
    /// the same day form a group. Every group of two or more is reported; the description check
    /// only chooses the wording of the reason.
    /// </summary>
    public IReadOnlyList<DuplicateGroup> DetectDuplicates(IReadOnlyList<StatementTransaction> transactions)
    {
        var duplicates = new List<DuplicateGroup>();

        // Group by exact date and absolute amount
        var grouped = transactions
            .Where(t => t.IsValid)
            .GroupBy(t => new { t.Date, Amount = Math.Abs(t.Amount) })
            .Where(g => g.Count() > 1);

        foreach (var group in grouped)
        {
            var items = group.ToList();

            // Check for similar descriptions
            var descriptionGroups = items
                .GroupBy(t => t.Description?.ToLowerInvariant() ?? "")
                .Where(g => g.Count() > 1);

            // Descriptions are compared in lowercase, and a missing description counts as empty.
            // RowNumbers still lists every row in the date-and-amount group, not only those with
            // matching descriptions.
            if (descriptionGroups.Any())
            {
                duplicates.Add(new DuplicateGroup
                {
                    RowNumbers = items.Select(t => t.RowNumber).ToList(),
                    Amount = group.Key.Amount,
                    Date = group.Key.Date,
                    Reason = $"{items.Count} transactions with same amount ({group.Key.Amount:C}) and similar descriptions"
                });
            }
            else
            {
                duplicates.Add(new DuplicateGroup
                {
                    RowNumbers = items.Select(t => t.RowNumber).ToList(),
                    Amount = group.Key.Amount,
                    Date = group.Key.Date,
                    Reason = $"{items.Count} transactions with same amount ({group.Key.Amount:C}) on {group.Key.Date:d}"
                });
            }
        }

        return duplicates;
    }

    /// <summary>
    /// Flags each valid row against a threshold chosen by account type and against the median
    /// absolute amount. One row can gain several flags.
    /// </summary>
    public IReadOnlyList<AnomalyFlag> DetectAnomalies(
        IReadOnlyList<StatementTransaction> transactions,
        string? accountType = null)
    {
        var anomalies = new List<AnomalyFlag>();

        // Determine large amount threshold based on account type
        var threshold = accountType?.ToLowerInvariant() switch
        {
            "checking" => 5000m,
            "savings" => 10000m,
            "credit" or "creditcard" => 3000m,
            _ => DefaultLargeAmountThreshold
        };

        // Calculate median amount for comparison
        var amounts = transactions
            .Where(t => t.IsValid)
            .Select(t => Math.Abs(t.Amount))
            .OrderBy(a => a)
            .ToList();

        // For an even count this takes the upper of the two middle values: for [5, 20, 40, 100],
        // index 2 gives 40, not the average 30.
        var medianAmount = amounts.Count > 0
            ? amounts[amounts.Count / 2]
            : 0m;

        foreach (var transaction in transactions.Where(t => t.IsValid))
        {
            var absAmount = Math.Abs(transaction.Amount);

            // Large amount check
            if (absAmount >= threshold)
            {
                // The comparison is >=, so a checking-account row of exactly 5000.00 is flagged.
                anomalies.Add(new AnomalyFlag
                {
                    RowNumber = transaction.RowNumber,
                    Type = AnomalyType.LargeAmount,
                    Description = $"Row {transaction.RowNumber}: Large amount {transaction.Amount:C} exceeds threshold {threshold:C}",
                    Severity = AnomalySeverity.Warning
                });
            }

            // Unusual amount (compared to median)
            if (medianAmount > 0 && absAmount > medianAmount * 10 && absAmount < threshold)
            {
                // This applies only below the threshold, so a row is never flagged both here and
                // as over the threshold. With a median of 40, rows above 400 and below the
                // threshold are flagged here. A median of zero turns this check off.
                anomalies.Add(new AnomalyFlag
                {
                    RowNumber = transaction.RowNumber,
                    Type = AnomalyType.LargeAmount,
                    Description = $"Row {transaction.RowNumber}: Amount {transaction.Amount:C} is unusually large compared to median {medianAmount:C}",
                    Severity = AnomalySeverity.Info
                });
            }

            // Round number check
            if (IsRoundNumber(absAmount) && absAmount >= 100)
            {
                // Whole amounts of 100 or more are flagged, so 250.00 is flagged while 99.00 and
                // 250.01 are not.
                anomalies.Add(new AnomalyFlag
                {
                    RowNumber = transaction.RowNumber,
                    Type = AnomalyType.RoundNumber,
                    Description = $"Row {transaction.RowNumber}: Round amount {transaction.Amount:C}",
                    Severity = AnomalySeverity.Info
                });
            }

            // Test transaction check
            if (IsTestTransaction(transaction))
            {
                // Unlike the Info flags above, this one reaches the warnings list in Validate.
                anomalies.Add(new AnomalyFlag
                {
                    RowNumber = transaction.RowNumber,
                    Type = AnomalyType.TestTransaction,
                    Description = $"Row {transaction.RowNumber}: Possible test transaction - '{transaction.Description}'",
                    Severity = AnomalySeverity.Warning
                });
            }
        }

        return anomalies;
    }

    /// <summary>
    /// Both bounds are inclusive, and valid rows are the only ones checked. If either statement
    /// date is missing, the result is empty, so the check produces no warnings.
    /// </summary>
    public IReadOnlyList<DateRangeIssue> ValidateDateRange(
        IReadOnlyList<StatementTransaction> transactions,
        DateOnly? statementStart,
        DateOnly? statementEnd)
    {
        var issues = new List<DateRangeIssue>();

        if (!statementStart.HasValue || !statementEnd.HasValue)
        {
            return issues; // Can't validate without statement dates
        }

        var start = statementStart.Value;
        var end = statementEnd.Value;

        foreach (var transaction in transactions.Where(t => t.IsValid))
        {
            if (transaction.Date < start)
            {
                issues.Add(new DateRangeIssue
                {
                    RowNumber = transaction.RowNumber,
                    Date = transaction.Date,
                    Description = $"Row {transaction.RowNumber}: Date {transaction.Date:d} is before statement start {start:d}"
                });
            }
            else if (transaction.Date > end)
            {
                issues.Add(new DateRangeIssue
                {
                    RowNumber = transaction.RowNumber,
                    Date = transaction.Date,
                    Description = $"Row {transaction.RowNumber}: Date {transaction.Date:d} is after statement end {end:d}"
                });
            }
        }

        return issues;
    }

    private static bool IsRoundNumber(decimal amount)
    {
        // An amount equal to its floor has no fractional part, and the amount > 0 condition keeps
        // zero out. For example, 1.50 against a floor of 1 is false.
        return amount == Math.Floor(amount) && amount > 0;
    }

    private static bool IsTestTransaction(StatementTransaction transaction)
    {
        // A null or empty description is never treated as a test transaction.
        if (string.IsNullOrEmpty(transaction.Description))
            return false;

        var description = transaction.Description.ToLowerInvariant();
        // Each indicator is matched as a substring of the lowercased description, so it also
        // matches inside a longer word or number.
        var testIndicators = new[] { "test", "dummy", "sample", "example", "placeholder", "xxx", "yyy", "zzz", "abc", "123", "asdf", "qwerty" };

        return testIndicators.Any(indicator => description.Contains(indicator));
    }
}
