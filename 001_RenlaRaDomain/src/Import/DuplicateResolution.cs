/*
 * Remembers how a suspected duplicate was settled for one account, keyed by a fingerprint built
 * from a payee and a rounded amount, so the same decision can be applied again. Create rounds the
 * amount, builds the fingerprint and stores it. Matches and MatchesFingerprint compare candidates
 * against that fingerprint, and RecordApplication counts each reuse. Only
 * GenerateFingerprintFromRaw cleans up raw bank text; Create and Matches expect an already
 * normalized payee.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Import;

public class DuplicateResolution : AggregateRoot<DuplicateResolutionId>
{
    public Guid AccountId { get; private set; }
    public string Fingerprint { get; private set; } = string.Empty;
    public string NormalizedPayee { get; private set; } = string.Empty;
    /// <summary>
    /// Holds the absolute amount rounded to whole units, so a debit and a credit of the same size
    /// share one pattern.
    /// </summary>
    public decimal AmountPattern { get; private set; }
    public DuplicateResolutionType Resolution { get; private set; }
    public int AppliedCount { get; private set; }
    public DateTime? LastAppliedAt { get; private set; }
    public TransactionId? OriginalTransactionId { get; private set; }
    public string? Note { get; private set; }

    private DuplicateResolution() { }

    private DuplicateResolution(
        Guid accountId,
        string fingerprint,
        string normalizedPayee,
        decimal amountPattern,
        DuplicateResolutionType resolution,
        TransactionId? originalTransactionId,
        string? note)
    {
        Id = DuplicateResolutionId.New();
        AccountId = accountId;
        Fingerprint = fingerprint;
        NormalizedPayee = normalizedPayee;
        AmountPattern = amountPattern;
        Resolution = resolution;
        OriginalTransactionId = originalTransactionId;
        Note = note;
        AppliedCount = 0;
    }

    public static DuplicateResolution Create(
        Guid accountId,
        string normalizedPayee,
        decimal amount,
        DuplicateResolutionType resolution,
        TransactionId? originalTransactionId = null,
        string? note = null)
    {
        Guard.NotEmpty(accountId, nameof(accountId));
        Guard.NotNullOrWhiteSpace(normalizedPayee, nameof(normalizedPayee));

        // Math.Round with no mode uses banker's rounding, so -12.50 becomes 12 and 13.50 becomes
        // 14. Amounts that round to the same whole unit then collide; for example, 41.80 and 42.30
        // both give 42.
        var normalizedAmount = Math.Round(Math.Abs(amount), 0);

        var fingerprint = GenerateFingerprint(normalizedPayee, normalizedAmount);

        return new DuplicateResolution(
            accountId,
            fingerprint,
            normalizedPayee,
            normalizedAmount,
            resolution,
            originalTransactionId,
            note);
    }

    public static DuplicateResolution CreateSkip(
        Guid accountId,
        string normalizedPayee,
        decimal amount,
        TransactionId? originalTransactionId = null,
        string? note = null) =>
        Create(accountId, normalizedPayee, amount, DuplicateResolutionType.Skip, originalTransactionId, note);

    public static DuplicateResolution CreateAllow(
        Guid accountId,
        string normalizedPayee,
        decimal amount,
        TransactionId? originalTransactionId = null,
        string? note = null) =>
        Create(accountId, normalizedPayee, amount, DuplicateResolutionType.Allow, originalTransactionId, note);

    public void RecordApplication()
    {
        AppliedCount++;
        LastAppliedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Changes the decision in place without touching AppliedCount or LastAppliedAt, so earlier
    /// counts carry over to the new decision.
    /// </summary>
    public void UpdateResolution(DuplicateResolutionType newResolution)
    {
        Resolution = newResolution;
    }

    public void SetNote(string? note)
    {
        // Trims on update and keeps null as null; a note passed to Create is stored untrimmed.
        Note = note?.Trim();
    }

    /// <summary>
    /// Compares with ordinal, case-insensitive rules, although fingerprints from
    /// GenerateFingerprint are already lowercase.
    /// </summary>
    public bool MatchesFingerprint(string fingerprint) =>
        string.Equals(Fingerprint, fingerprint, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Applies the same rounding as Create to an already normalized payee, so a stored "acme|42"
    /// matches ("Acme", -41.80). NormalizePayee is not run here; raw text is handled by
    /// GenerateFingerprintFromRaw.
    /// </summary>
    public bool Matches(string normalizedPayee, decimal amount)
    {
        var normalizedAmount = Math.Round(Math.Abs(amount), 0);
        var fingerprint = GenerateFingerprint(normalizedPayee, normalizedAmount);
        return MatchesFingerprint(fingerprint);
    }

    /// <summary>
    /// Joins the lowercased, trimmed payee and the amount with no decimals using a pipe; for
    /// example, (" Acme ", 42) gives "acme|42".
    /// </summary>
    public static string GenerateFingerprint(string normalizedPayee, decimal amountPattern)
    {
        var payee = normalizedPayee.ToLowerInvariant().Trim();
        var amount = amountPattern.ToString("F0");
        return $"{payee}|{amount}";
    }

    public static string GenerateFingerprintFromRaw(string rawPayee, decimal amount)
    {
        var normalized = NormalizePayee(rawPayee);
        var normalizedAmount = Math.Round(Math.Abs(amount), 0);
        return GenerateFingerprint(normalized, normalizedAmount);
    }

    /// <summary>
    /// Returns an empty string for null or blank input, which GenerateFingerprint turns into "|42"
    /// for 42. Prefixes are tried in array order on the shrinking string. So "pos purchase coffee"
    /// loses both prefixes and becomes "coffee", while "purchase pos coffee" keeps "pos coffee"
    /// because "pos" was checked before "purchase" was removed.
    /// </summary>
    private static string NormalizePayee(string payee)
    {
        if (string.IsNullOrWhiteSpace(payee))
            return string.Empty;

        var normalized = payee.ToLowerInvariant().Trim();

        var prefixes = new[] { "checkcard", "pos", "ach", "debit", "credit", "wire", "transfer", "purchase" };
        foreach (var prefix in prefixes)
        {
            if (normalized.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                normalized = normalized[prefix.Length..].TrimStart();
        }

        // The first pass drops a trailing reference of eight or more digits whole; the second then
        // replaces dd/dd date fragments and any run of four digits left.
        normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"\s+\d{8,}$", "");
        normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"\d{2}/\d{2}|\d{4}", " ");
        // Collapses the gaps left by the replacements and trims them; for example, "amazon mktp
        // 12/03 98765432" loses its reference, then its date, and ends as "amazon mktp".
        normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"\s+", " ").Trim();

        return normalized;
    }
}
