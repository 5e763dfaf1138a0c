namespace RenlaRa.Domain.Common;

/// <summary>
/// Aggregates over sequences of Money. All amounts must share one currency; an empty sequence
/// has no currency and throws.
/// </summary>
public static class MoneyExtensions
{
    public static Money Sum(this IEnumerable<Money> amounts)
    {
        Money? total = null;
        foreach (var amount in amounts)
            total = total is null ? amount : total.Add(amount);

        return total ?? throw new InvalidOperationException("Cannot sum an empty sequence of money.");
    }

    public static Money Average(this IEnumerable<Money> amounts)
    {
        var list = amounts as IReadOnlyCollection<Money> ?? amounts.ToList();
        if (list.Count == 0)
            throw new InvalidOperationException("Cannot average an empty sequence of money.");

        return list.Sum().Divide(list.Count);
    }
}
