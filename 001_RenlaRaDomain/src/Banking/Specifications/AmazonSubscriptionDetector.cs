namespace RenlaRa.Domain.Banking.Specifications;

/// <summary>An Amazon charge recognised as a subscription, which has no order to match.</summary>
public sealed record AmazonSubscriptionDetection(string SubscriptionType, string SuggestedCategoryName);

/// <summary>
/// Recognises Amazon subscription charges (Prime, Prime Video, Kindle Unlimited, Audible,
/// Amazon Music, AWS) from the bank text. A zero amount is not a charge.
/// </summary>
public static class AmazonSubscriptionDetector
{
    private static readonly (string[] Markers, string Type, string Category)[] Subscriptions =
    [
        (["PRIME VIDEO", "PRIMEVIDEO", "AMAZON VIDEO"], "Prime Video", "Entertainment"),
        (["KINDLE UNLTD", "KINDLE UNLIMITED"], "Kindle Unlimited", "Books"),
        (["AUDIBLE"], "Audible", "Books"),
        (["AMAZON MUSIC", "AMZN MUSIC", "DIGITAL MUSIC"], "Amazon Music", "Entertainment"),
        (["AWS", "AMAZON WEB SERVICES"], "AWS", "Software & Web Services"),
        (["PRIME MEMBERSHIP", "AMAZON PRIME", "AMZN PRIME", "PRIME*"], "Prime Membership", "Subscriptions"),
    ];

    public static AmazonSubscriptionDetection? Detect(string? bankText, decimal amount)
    {
        if (string.IsNullOrWhiteSpace(bankText) || amount == 0)
            return null;

        var words = " " + bankText.ToUpperInvariant() + " ";
        foreach (var (markers, type, category) in Subscriptions)
        {
            if (markers.Any(m => m == "AWS" ? words.Contains(" AWS ") : words.Contains(m)))
                return new AmazonSubscriptionDetection(type, category);
        }

        return null;
    }
}
