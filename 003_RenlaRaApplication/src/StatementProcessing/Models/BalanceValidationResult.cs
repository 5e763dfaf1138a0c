namespace RenlaRa.Application.StatementProcessing.Models;

/// <summary>
/// Result of balance math validation.
/// </summary>
/// <param name="Passed">True if beginning + transactions = ending within tolerance</param>
/// <param name="BeginningBalance">Beginning balance from statement</param>
/// <param name="EndingBalance">Ending balance from statement</param>
/// <param name="CalculatedEndingBalance">Calculated: Beginning + sum(transactions)</param>
/// <param name="Difference">Difference between calculated and actual ending balance</param>
/// <param name="Tolerance">Tolerance used for validation</param>
/// <param name="Warning">Warning message if validation failed</param>
/// <param name="CouldValidate">True if both beginning and ending balances were available</param>
public record BalanceValidationResult
{
    public bool Passed { get; init; }
    /// <summary>
    /// The balance values stay null only for CannotValidate results. Pass and Fail always set them.
    /// </summary>
    public decimal? BeginningBalance { get; init; }
    public decimal? EndingBalance { get; init; }
    public decimal? CalculatedEndingBalance { get; init; }
    /// <summary>
    /// Always zero or positive, because it is stored as an absolute value. For CannotValidate it
    /// stays 0.
    /// </summary>
    public decimal Difference { get; init; }
    public decimal Tolerance { get; init; }
    public string? Warning { get; init; }
    public bool CouldValidate { get; init; }

    /// <summary>
    /// Creates a passing result.
    /// </summary>
    public static BalanceValidationResult Pass(
        decimal beginningBalance,
        decimal endingBalance,
        decimal calculatedEndingBalance,
        decimal tolerance)
    {
        return new BalanceValidationResult
        {
            Passed = true,
            CouldValidate = true,
            BeginningBalance = beginningBalance,
            EndingBalance = endingBalance,
            CalculatedEndingBalance = calculatedEndingBalance,
            Difference = Math.Abs(calculatedEndingBalance - endingBalance),
            Tolerance = tolerance
        };
    }

    /// <summary>
    /// Creates a failing result.
    /// </summary>
    public static BalanceValidationResult Fail(
        decimal beginningBalance,
        decimal endingBalance,
        decimal calculatedEndingBalance,
        decimal tolerance,
        string? warning = null)
    {
        // The order of the subtraction does not matter here, since the result is an absolute
        // value.
        var difference = Math.Abs(calculatedEndingBalance - endingBalance);
        // This default is used only when the caller passes no warning.
        var defaultWarning = $"Balance mismatch: Beginning ({beginningBalance:C}) + Transactions = {calculatedEndingBalance:C}, " +
                             $"but statement shows ending balance of {endingBalance:C}. Difference: {difference:C}. " +
                             $"Please verify the amounts are correct.";

        return new BalanceValidationResult
        {
            Passed = false,
            CouldValidate = true,
            BeginningBalance = beginningBalance,
            EndingBalance = endingBalance,
            CalculatedEndingBalance = calculatedEndingBalance,
            Difference = difference,
            Tolerance = tolerance,
            Warning = warning ?? defaultWarning
        };
    }

    /// <summary>
    /// Creates a result indicating validation could not be performed.
    /// </summary>
    public static BalanceValidationResult CannotValidate(string reason)
    {
        // Only Warning is set here, so Difference and Tolerance stay 0 and the balances stay null.
        return new BalanceValidationResult
        {
            Passed = false,
            CouldValidate = false,
            Warning = reason
        };
    }
}
