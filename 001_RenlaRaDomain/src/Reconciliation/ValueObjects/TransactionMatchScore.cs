using System.Collections.Generic;
using System.Linq;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Reconciliation.ValueObjects;

/// <summary>
/// Value object representing the score for a transaction match
/// </summary>
public sealed record TransactionMatchScore : ValueObject
{
    /// <summary>
    /// Maximum score for amount match (0-50)
    /// </summary>
    public const int MaxAmountScore = 50;
    
    /// <summary>
    /// Maximum score for date match (0-30)
    /// </summary>
    public const int MaxDateScore = 30;
    
    /// <summary>
    /// Maximum score for payee match (0-20)
    /// </summary>
    public const int MaxPayeeScore = 20;

    /// <summary>
    /// High confidence threshold (>=70)
    /// </summary>
    public const int HighConfidenceThreshold = 70;
    
    /// <summary>
    /// Medium confidence threshold (50-70)
    /// </summary>
    public const int MediumConfidenceThreshold = 50;

    /// <summary>
    /// Gets the amount match score (0-50)
    /// </summary>
    public int AmountScore { get; init; }
    
    /// <summary>
    /// Gets the date match score (0-30)
    /// </summary>
    public int DateScore { get; init; }
    
    /// <summary>
    /// Gets the payee match score (0-20)
    /// </summary>
    public int PayeeScore { get; init; }

    /// <summary>
    /// Gets the reasons supporting this match.
    /// </summary>
    public IReadOnlyList<string> MatchReasons { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Gets the total score (0-100)
    /// </summary>
    public int TotalScore => AmountScore + DateScore + PayeeScore;
    
    /// <summary>
    /// Gets whether this is a high confidence match
    /// </summary>
    public bool IsHighConfidence => TotalScore >= HighConfidenceThreshold;
    
    /// <summary>
    /// Gets whether this is a medium confidence match
    /// </summary>
    public bool IsMediumConfidence => TotalScore >= MediumConfidenceThreshold && TotalScore < HighConfidenceThreshold;
    
    /// <summary>
    /// Gets whether this is a low confidence match
    /// </summary>
    public bool IsLowConfidence => TotalScore < MediumConfidenceThreshold;

    /// <summary>
    /// Gets the confidence level as a string
    /// </summary>
    public string ConfidenceLevel
    {
        // The three flags partition TotalScore with no gap: 70 and above is High, 50 to 69 Medium,
        // below 50 Low, so a score of 70 reads "High" and 69 reads "Medium".
        get
        {
            // High is tested first so the order matches the thresholds; reordering is harmless
            // only while the Medium range stays below 70.
            if (IsHighConfidence) return "High";
            if (IsMediumConfidence) return "Medium";
            return "Low";
        }
    }

    /// <summary>
    /// Creates a zero score (no match)
    /// </summary>
    public static TransactionMatchScore Zero => new();

    /// <summary>
    /// Creates a perfect score
    /// </summary>
    public static TransactionMatchScore Perfect => new()
    {
        AmountScore = MaxAmountScore,
        DateScore = MaxDateScore,
        PayeeScore = MaxPayeeScore,
        MatchReasons = new[] { "Perfect match" }
    };

    /// <summary>
    /// Creates a match score builder
    /// </summary>
    public static TransactionMatchScoreBuilder Builder() => new();

    /// <summary>
    /// Creates a new score with the specified amount score
    /// </summary>
    /// <param name="score">Amount score (0-50)</param>
    /// <param name="reason">Optional reason for this score</param>
    /// <returns>A new TransactionMatchScore with the amount score</returns>
    public TransactionMatchScore WithAmountScore(int score, string? reason = null)
    {
        // Rejects out-of-range input so TotalScore stays within 0-100; 50 is accepted, 51 throws
        // before any copy is made.
        Guard.Against(score < 0 || score > MaxAmountScore, $"Amount score must be between 0 and {MaxAmountScore}");

        // Copies the reasons into a new list even when no reason is given, so the returned record
        // never shares a mutable list with this instance.
        var newReasons = reason != null
            ? MatchReasons.Append(reason).ToList()
            : MatchReasons.ToList();

        // The with expression copies every other component, so date and payee scores and existing
        // reasons carry over unchanged.
        return this with { AmountScore = score, MatchReasons = newReasons };
    }

    /// <summary>
    /// Creates a new score with the specified date score
    /// </summary>
    /// <param name="score">Date score (0-30)</param>
    /// <param name="reason">Optional reason for this score</param>
    /// <returns>A new TransactionMatchScore with the date score</returns>
    public TransactionMatchScore WithDateScore(int score, string? reason = null)
    {
        // Same range rule as the amount score with an upper bound of 30; for example 30 is
        // accepted and 31 throws.
        Guard.Against(score < 0 || score > MaxDateScore, $"Date score must be between 0 and {MaxDateScore}");

        // A null reason adds nothing; an empty string is still appended as a reason.
        var newReasons = reason != null
            ? MatchReasons.Append(reason).ToList()
            : MatchReasons.ToList();

        return this with { DateScore = score, MatchReasons = newReasons };
    }

    /// <summary>
    /// Creates a new score with the specified payee score
    /// </summary>
    /// <param name="score">Payee score (0-20)</param>
    /// <param name="reason">Optional reason for this score</param>
    /// <returns>A new TransactionMatchScore with the payee score</returns>
    public TransactionMatchScore WithPayeeScore(int score, string? reason = null)
    {
        // Upper bound 20 keeps the payee part within its share, so 50 + 30 + 20 gives the 100 of
        // Perfect.
        Guard.Against(score < 0 || score > MaxPayeeScore, $"Payee score must be between 0 and {MaxPayeeScore}");

        var newReasons = reason != null
            ? MatchReasons.Append(reason).ToList()
            : MatchReasons.ToList();

        return this with { PayeeScore = score, MatchReasons = newReasons };
    }
}

/// <summary>
/// Builder for creating TransactionMatchScore instances
/// </summary>
public class TransactionMatchScoreBuilder
{
    /// <summary>
    /// Unset components stay 0, so a builder with no calls builds a score equal in value to Zero,
    /// Low confidence.
    /// </summary>
    private int _amountScore;
    private int _dateScore;
    private int _payeeScore;
    /// <summary>
    /// Reasons accumulate in call order; calling the same setter twice keeps both reasons while
    /// only the last score survives.
    /// </summary>
    private readonly List<string> _reasons = new();

    /// <summary>
    /// Sets the amount score
    /// </summary>
    /// <param name="score">Amount score (0-50)</param>
    /// <param name="reason">Optional reason</param>
    /// <returns>The builder for chaining</returns>
    public TransactionMatchScoreBuilder WithAmountScore(int score, string? reason = null)
    {
        // The builder applies the same bounds as the record's own With methods, so both paths
        // reject identical inputs.
        Guard.Against(score < 0 || score > TransactionMatchScore.MaxAmountScore, $"Amount score must be between 0 and {TransactionMatchScore.MaxAmountScore}");
        _amountScore = score;
        if (reason != null) _reasons.Add(reason);
        return this;
    }

    /// <summary>
    /// Sets the date score
    /// </summary>
    /// <param name="score">Date score (0-30)</param>
    /// <param name="reason">Optional reason</param>
    /// <returns>The builder for chaining</returns>
    public TransactionMatchScoreBuilder WithDateScore(int score, string? reason = null)
    {
        Guard.Against(score < 0 || score > TransactionMatchScore.MaxDateScore, $"Date score must be between 0 and {TransactionMatchScore.MaxDateScore}");
        _dateScore = score;
        if (reason != null) _reasons.Add(reason);
        return this;
    }

    /// <summary>
    /// Sets the payee score
    /// </summary>
    /// <param name="score">Payee score (0-20)</param>
    /// <param name="reason">Optional reason</param>
    /// <returns>The builder for chaining</returns>
    public TransactionMatchScoreBuilder WithPayeeScore(int score, string? reason = null)
    {
        Guard.Against(score < 0 || score > TransactionMatchScore.MaxPayeeScore, $"Payee score must be between 0 and {TransactionMatchScore.MaxPayeeScore}");
        _payeeScore = score;
        if (reason != null) _reasons.Add(reason);
        return this;
    }

    /// <summary>
    /// Adds a reason for the match
    /// </summary>
    /// <param name="reason">Reason for the match</param>
    /// <returns>The builder for chaining</returns>
    public TransactionMatchScoreBuilder WithReason(string reason)
    {
        // Adds the reason as given with no null or duplicate check.
        _reasons.Add(reason);
        return this;
    }

    /// <summary>
    /// Builds the TransactionMatchScore instance
    /// </summary>
    /// <returns>The created TransactionMatchScore</returns>
    public TransactionMatchScore Build()
    {
        // AsReadOnly wraps the builder's list rather than copying it, so later calls on this
        // builder also change reasons seen through scores already built.
        return new TransactionMatchScore
        {
            AmountScore = _amountScore,
            DateScore = _dateScore,
            PayeeScore = _payeeScore,
            MatchReasons = _reasons.AsReadOnly()
        };
    }
}
