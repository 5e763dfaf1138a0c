namespace RenlaRa.Domain.Banking.Specifications;

/// <summary>
/// Strips the boilerplate that Amazon puts in front of item titles ("Amazon.com:", "Amazon Brand -",
/// "Amazon Basics" and the like), so that what remains names the product itself.
/// "Amazon Brand - Solimo Paper Towels" gives "Solimo Paper Towels". A title with none of these
/// prefixes comes back trimmed and otherwise unchanged.
/// </summary>
public static class AmazonItemDescriptionCleaner
{
    private static readonly string[] Prefixes =
    [
        "Amazon.com:",
        "Amazon.com -",
        "Amazon Brand -",
        "Amazon Brand",
        "AmazonBasics",
        "Amazon Basics",
        "Amazon Essentials",
        "Amazon Commercial",
        "Amazon Renewed",
    ];

    public static string Clean(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            return string.Empty;
        }

        var cleaned = description.Trim();
        var stripped = true;
        // Prefixes can stack ("Amazon.com: Amazon Basics ..."), so stripping repeats until none
        // is left at the front.
        while (stripped)
        {
            stripped = false;
            foreach (var prefix in Prefixes)
            {
                if (cleaned.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    cleaned = cleaned[prefix.Length..].TrimStart(' ', '-', ':', ',', '|');
                    stripped = true;
                    break;
                }
            }
        }

        return cleaned.Trim();
    }
}
