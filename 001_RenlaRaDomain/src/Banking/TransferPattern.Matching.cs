using System.Text.RegularExpressions;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Domain.Banking;

// Members the transfer matching and learning code calls (Application Banking, Infrastructure
// repository); NormalizedPayeePattern is the outgoing side's payee pattern.
public partial class TransferPattern
{
    /// <summary>Payee pattern seen on the incoming side; null when none was recorded.</summary>
    public string? IncomingPayeePattern { get; private set; }

    /// <summary>Days from the outgoing to the incoming transaction at the last confirmation.</summary>
    public int DateOffsetDays { get; private set; }

    public string OutgoingPayeePattern => NormalizedPayeePattern;

    public int ConfirmationCount { get => Count; private set => Count = value; }

    /// <summary>One point per confirmation after the first, at most 5.</summary>
    public int ConfidenceBonus => Math.Clamp(Count - 1, 0, 5);

    /// <summary>Not confirmed (or, never confirmed again, not created) in the last six months.</summary>
    public bool IsStale => (LastUsedAt ?? CreatedAt) < DateTime.UtcNow.AddMonths(-6);

    /// <summary>The normalized form patterns are stored and looked up in.</summary>
    public static string NormalizePayee(string payee) => PayeeMaster.NormalizeName(payee);

    public static TransferPattern Create(
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        string outgoingPayeePattern,
        string? incomingPayeePattern,
        int dateOffsetDays)
    {
        var pattern = new TransferPattern
        {
            Id = TransferPatternId.New(),
            OutgoingAccountId = outgoingAccountId ?? throw new ArgumentNullException(nameof(outgoingAccountId)),
            IncomingAccountId = incomingAccountId ?? throw new ArgumentNullException(nameof(incomingAccountId)),
            NormalizedPayeePattern = outgoingPayeePattern,
            IncomingPayeePattern = string.IsNullOrWhiteSpace(incomingPayeePattern) ? null : incomingPayeePattern,
            DateOffsetDays = dateOffsetDays,
            Count = 1,
            IsActive = true,
            CreatedAt = DateTime.UtcNow
        };
        return pattern;
    }

    /// <summary>Counts one more confirmation and keeps its date offset as the current one.</summary>
    public void RecordConfirmation(int dateOffsetDays)
    {
        IncrementCount();
        DateOffsetDays = dateOffsetDays;
    }

    /// <summary>True when the offset is within toleranceDays of the confirmed offset.</summary>
    public bool IsWithinDateTolerance(int dateOffsetDays, int toleranceDays) =>
        Math.Abs(dateOffsetDays - DateOffsetDays) <= toleranceDays;

    /// <summary>Outgoing payee pattern against a normalized payee; '*' in the pattern matches any text.</summary>
    public bool MatchesPayee(string normalizedPayee) => Matches(NormalizedPayeePattern, normalizedPayee);

    /// <summary>Incoming payee pattern against a normalized payee; false when none was recorded.</summary>
    public bool MatchesIncomingPayee(string normalizedPayee) => Matches(IncomingPayeePattern, normalizedPayee);

    private static bool Matches(string? pattern, string normalizedPayee)
    {
        if (string.IsNullOrWhiteSpace(pattern) || string.IsNullOrWhiteSpace(normalizedPayee))
            return false;

        var payee = normalizedPayee.Trim();
        if (!pattern.Contains('*'))
            return string.Equals(pattern.Trim(), payee, StringComparison.OrdinalIgnoreCase);

        var regex = "^" + string.Join(".*", pattern.Trim().Split('*').Select(Regex.Escape)) + "$";
        return Regex.IsMatch(payee, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
