namespace RenlaRa.Domain.Banking.Specifications;

/// <summary>
/// Tells whether a bank transaction is an Amazon purchase, from its payee text and an optional
/// second text (memo, merchant name or original payee). Either text naming Amazon is enough:
/// "AMAZON", "AMZN" (as in "AMZN MKTP US" or "Amzn.com/bill") in any case.
/// </summary>
public sealed class AmazonTransactionSpecification
{
    private static readonly string[] Markers = ["AMAZON", "AMZN"];

    public bool IsSatisfiedBy(string? payee, string? secondaryText = null) =>
        NamesAmazon(payee) || NamesAmazon(secondaryText);

    private static bool NamesAmazon(string? text) =>
        !string.IsNullOrWhiteSpace(text)
        && Markers.Any(m => text.Contains(m, StringComparison.OrdinalIgnoreCase));
}
