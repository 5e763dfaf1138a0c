using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Categorization.ValueObjects;

/// <summary>
/// Value object representing the confidence score of an AI categorization suggestion.
/// Provides helpers for interpreting the confidence level.
/// </summary>
public sealed record AIConfidenceScore : ValueObject, IComparable<AIConfidenceScore>
{
    /// <summary>
    /// A score of exactly 0.85 counts as High; 0.8499 is Medium.
    /// </summary>
    private const decimal HighThresholdValue = 0.85m;
    /// <summary>
    /// A score of exactly 0.5 counts as Medium; 0.4999 is Low.
    /// </summary>
    private const decimal MediumThresholdValue = 0.5m;

    private readonly decimal _value;

    /// <summary>
    /// The confidence score value between 0 and 1.
    /// </summary>
    public decimal Value => _value;

    /// <summary>
    /// Private so every outside instance goes through Create's 0 to 1 range check.
    /// </summary>
    private AIConfidenceScore(decimal value) => _value = value;

    /// <summary>
    /// Creates an AI confidence score.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if value is not between 0 and 1.</exception>
    public static AIConfidenceScore Create(decimal value)
    {
        if (value < 0m || value > 1m)
            throw new ArgumentOutOfRangeException(nameof(value), value, "Confidence score must be between 0 and 1.");

        return new AIConfidenceScore(value);
    }

    /// <summary>
    /// Represents no confidence (0%).
    /// </summary>
    public static AIConfidenceScore Zero => new(0m);

    /// <summary>
    /// Represents perfect confidence (100%).
    /// </summary>
    public static AIConfidenceScore Perfect => new(1m);

    /// <summary>
    /// Creates a high confidence score (>= 85%).
    /// </summary>
    public static AIConfidenceScore HighThreshold => new(HighThresholdValue);

    /// <summary>
    /// Creates a medium confidence score (50-84%).
    /// </summary>
    public static AIConfidenceScore MediumThreshold => new(MediumThresholdValue);

    /// <summary>
    /// The confidence level based on the score.
    /// </summary>
    public ConfidenceLevel Level => Value switch
    {
        >= HighThresholdValue => ConfidenceLevel.High,
        >= MediumThresholdValue => ConfidenceLevel.Medium,
        _ => ConfidenceLevel.Low
    };

    /// <summary>
    /// True if confidence is high enough for auto-approval.
    /// </summary>
    public bool IsHigh => Value >= HighThresholdValue;

    /// <summary>
    /// True if confidence is medium (suggested but needs review).
    /// </summary>
    public bool IsMedium => Value >= MediumThresholdValue && Value < HighThresholdValue;

    /// <summary>
    /// True if confidence is low (not recommended).
    /// </summary>
    public bool IsLow => Value < MediumThresholdValue;

    /// <summary>
    /// True if this represents zero confidence (no suggestion).
    /// </summary>
    public bool IsZero => Value == 0m;

    /// <summary>
    /// True if this represents perfect confidence.
    /// </summary>
    public bool IsPerfect => Value == 1m;

    /// <summary>
    /// Returns the percentage representation (0-100).
    /// </summary>
    public string ToPercentageString() => $"{Math.Round(Value * 100)}%";

    public override string ToString() => ToPercentageString();

    public int CompareTo(AIConfidenceScore? other)
    {
        // Any score sorts after null, as IComparable expects.
        if (other is null) return 1;
        return Value.CompareTo(other.Value);
    }

    /// <summary>
    /// These operators read left.Value directly, so a null operand throws rather than comparing as
    /// smallest.
    /// </summary>
    public static bool operator >(AIConfidenceScore left, AIConfidenceScore right) => left.Value > right.Value;
    public static bool operator <(AIConfidenceScore left, AIConfidenceScore right) => left.Value < right.Value;
    public static bool operator >=(AIConfidenceScore left, AIConfidenceScore right) => left.Value >= right.Value;
    public static bool operator <=(AIConfidenceScore left, AIConfidenceScore right) => left.Value <= right.Value;

    /// <summary>
    /// Implicit conversion to decimal for use in calculations.
    /// </summary>
    public static implicit operator decimal(AIConfidenceScore score) => score.Value;
}
