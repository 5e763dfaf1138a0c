namespace RenlaRa.Application.Subscriptions.DTOs;

/// <summary>
/// Represents a single detected subscription transaction with all fields
/// needed to render a detection summary card in the UI.
/// </summary>
public record DetectedSubscriptionDto
{
    /// <summary>The detected subscription identifier.</summary>
    public Guid Id { get; init; }

    /// <summary>The normalized payee name displayed to the user (UserOverride takes precedence over auto-detected name).</summary>
    public string PayeeName { get; init; } = null!;

    /// <summary>The raw payee name before normalization or user override.</summary>
    public string RawPayeeName { get; init; } = null!;

    /// <summary>Whether the user has manually edited the payee name for this subscription.</summary>
    public bool IsPayeeUserEdited { get; init; }

    /// <summary>Identifier of the account where these transactions occurred.</summary>
    public Guid AccountId { get; init; }

    /// <summary>Name of the account where these transactions occurred.</summary>
    public string AccountName { get; init; } = null!;

    /// <summary>The charge amount (positive value representing the typical charge).</summary>
    public decimal Amount { get; init; }

    /// <summary>Human-readable formatted amount (e.g., "-$15.99").</summary>
    public string AmountFormatted { get; init; } = null!;

    /// <summary>Currency code for the amount (e.g., "USD", "EUR").</summary>
    public string CurrencyCode { get; init; } = "USD";

    /// <summary>Whether the charged amount varies between occurrences.</summary>
    public bool IsVariableAmount { get; init; }

    /// <summary>The maximum absolute variance across all amounts in the group.</summary>
    public decimal AmountVariance { get; init; }

    /// <summary>The detected payment frequency (Weekly, BiWeekly, Monthly, Quarterly, etc.).</summary>
    public string Frequency { get; init; } = null!;

    /// <summary>Human-readable frequency label (e.g., "Monthly", "Bi-Weekly").</summary>
    public string FrequencyLabel { get; init; } = null!;

    /// <summary>Average number of days between consecutive charges.</summary>
    public int AverageIntervalDays { get; init; }

    /// <summary>Date of the first detected charge in the series.</summary>
    public DateOnly FirstSeenDate { get; init; }

    /// <summary>Date of the most recent charge in the series.</summary>
    public DateOnly LastSeenDate { get; init; }

    /// <summary>Predicted date of the next expected charge.</summary>
    public DateOnly NextExpectedDate { get; init; }

    /// <summary>Total number of charges detected in this series.</summary>
    public int OccurrenceCount { get; init; }

    /// <summary>Detection confidence score from 0 to 100.</summary>
    public decimal ConfidenceScore { get; init; }

    /// <summary>Current status of this detected subscription.</summary>
    public string Status { get; init; } = null!;

    /// <summary>Human-readable status label (e.g., "Detected", "Paused").</summary>
    public string StatusLabel { get; init; } = null!;

    /// <summary>
    /// The category assigned to these transactions, if applicable.
    /// Null when no category was determined during detection.
    /// </summary>
    public Guid? CategoryId { get; init; }

    /// <summary>
    /// The display name of the category assigned to these transactions.
    /// Null when no category was determined during detection.
    /// </summary>
    public string? CategoryName { get; init; }

    /// <summary>
    /// Whether this detected subscription is classified as a business subscription.
    /// Business subscriptions are visually separated in the UI.
    /// </summary>
    public bool IsBusiness { get; init; }

    /// <summary>
    /// The normalized monthly cost equivalent (from AmortizedCost).
    /// For weekly × ~4.33, bi-weekly × ~2.17, annual ÷ 12, quarterly ÷ 3, semi-annual ÷ 2.
    /// </summary>
    public decimal MonthlyEquivalent { get; init; }

    /// <summary>
    /// Human-readable formatted monthly equivalent amount (e.g., "$15.99/mo").
    /// </summary>
    public string MonthlyEquivalentFormatted { get; init; } = null!;

    /// <summary>
    /// Whether NextExpectedDate is in the past relative to the current date.
    /// </summary>
    public bool IsOverdue { get; init; }

    /// <summary>
    /// Days until NextExpectedDate. Negative values indicate overdue dates.
    /// </summary>
    public int DaysUntilNext { get; init; }

    /// <summary>
    /// Confidence level classification for badge styling purposes.
    /// Values: "High" (80+), "Medium" (60-79), "Low" (below 60).
    /// </summary>
    public string ConfidenceLevel { get; init; } = "Medium";
}
