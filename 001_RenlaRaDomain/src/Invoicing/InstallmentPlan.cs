using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing;

/// <summary>
/// A recurring schedule's installment terms: the total being paid over
/// <see cref="Count"/> invoices.
/// </summary>
public sealed record InstallmentPlan : ValueObject
{
    public const int MaxCount = 999;
    const int MaxDescriptionLength = 500;

    public Guid RunId { get; }
    public Money Total { get; }
    public int Count { get; }
    public bool AppendCounter { get; }

    public Money RegularAmount => Money.USD(Split(Total.Amount, Count).Regular);
    public Money FinalAmount => Money.USD(Split(Total.Amount, Count).Final);

    InstallmentPlan(Guid runId, Money total, int count, bool appendCounter)
    {
        Guard.Require(runId != Guid.Empty, "Installment run id is required.");
        Guard.NotNull(total);
        Guard.Require(total.Amount > 0, "Installment total must be greater than zero.");
        Guard.Require(count >= 1 && count <= MaxCount,
            $"Number of installments must be between 1 and {MaxCount}.");

        RunId = runId;
        Total = total;
        Count = count;
        AppendCounter = appendCounter;
    }

    public static InstallmentPlan Create(Money total, int count, bool appendCounter)
        => new(Guid.NewGuid(), total, count, appendCounter);

    /// <summary>Rehydrates a plan from its persisted form.</summary>
    public static InstallmentPlan Restore(Guid runId, Money total, int count, bool appendCounter)
        => new(runId, total, count, appendCounter);

    /// <summary>
    /// `total / count` to 2dp (ROUND_HALF_UP), the last absorbing the rounding so the
    /// pieces sum to the total exactly.
    /// </summary>
    public static (decimal Regular, decimal Final) Split(decimal total, int count)
    {
        Guard.Require(count >= 1, "Number of installments must be at least 1.");

        // Example: 100.00 over 3 gives 33.33 each, and the last is 100.00 - 66.66 = 33.34. The
        // final part can also be smaller than the regular one: 0.05 over 2 rounds to 0.03, leaving
        // 0.02.
        decimal regular = decimal.Round(total / count, 2, MidpointRounding.AwayFromZero);
        // With count 1 the regular part is multiplied by zero, so the single installment is the
        // whole total.
        decimal final = total - regular * (count - 1);
        return (regular, final);
    }

    /// <summary>The Nth installment's amount; the final installment absorbs rounding.</summary>
    public Money AmountFor(int number)
    {
        EnsureInRange(number);
        // Only the number equal to Count takes the rounding, so billing numbers 1 through Count
        // always adds up to Total.
        return number == Count ? FinalAmount : RegularAmount;
    }

    /// <summary>
    /// The line description, with the `(n of count)` counter added when
    /// <see cref="AppendCounter"/> is on. The template text comes first, and the whole
    /// description is kept within 500 characters: the counter takes its share of the
    /// limit before the text does.
    /// </summary>
    public string Describe(string? baseText, int number)
    {
        Guard.NotNullOrWhiteSpace(baseText, nameof(baseText));
        EnsureInRange(number);

        string text = baseText.Trim();
        if (!AppendCounter)
            return text;

        string counter = $" ({number} of {Count})";
        // Example: a 3-of-12 counter " (3 of 12)" is 10 characters, so the text is cut to 490 and
        // then trimmed, which can leave it shorter still.
        int limit = MaxDescriptionLength - counter.Length;
        if (text.Length > limit)
            text = text[..limit].TrimEnd();

        return text + counter;
    }

    /// <summary>
    /// The next installment to bill: the lowest number not yet billed, or <c>null</c>
    /// when every installment is billed.
    /// </summary>
    /// <param name="billed">The installments already billed.</param>
    public int? NextNumber(IReadOnlyCollection<int> billed)
    {
        Guard.NotNull(billed);

        // The lowest gap is taken first, so a skipped or removed number is billed again before any
        // later one; numbers outside 1..Count are ignored.
        for (int n = 1; n <= Count; n++)
            if (!billed.Contains(n))
                return n;

        return null;
    }

    /// <summary>Whether every installment is covered.</summary>
    public bool IsFinished(IReadOnlyCollection<int> billed)
    {
        return NextNumber(billed) is null;
    }

    /// <summary>Returns a copy with <see cref="AppendCounter"/> adjusted.</summary>
    public InstallmentPlan WithAppendCounter(bool appendCounter)
        => new(RunId, Total, Count, appendCounter);

    void EnsureInRange(int number)
    {
        Guard.Require(number >= 1 && number <= Count,
            $"Installment number must be between 1 and {Count}.");
    }
}
