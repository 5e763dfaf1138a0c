/*
 * Rewrites log event properties so that values which look like personal or secret data are
 * replaced with a placeholder. Enrich renders each property to text and runs it through RedactPii.
 * It stores a new string property only when the text changed, so untouched properties keep their
 * original type. RedactPii applies its patterns in a fixed order, each to the previous step's
 * output. Account and routing numbers are redacted only when a keyword appears just before them.
 * The message template text itself is never altered.
 */
using System.Text.RegularExpressions;
using Serilog.Core;
using Serilog.Events;

namespace RenlaRa.Desktop.Services.Logging;

/// <summary>
/// Serilog enricher that detects and redacts PII patterns in log messages.
/// </summary>
public partial class PiiRedactionEnricher : ILogEventEnricher
{
    private const string RedactedText = "[REDACTED]";

    private static readonly Regex EmailPattern = EmailRegex();
    private static readonly Regex SsnPattern = SsnRegex();
    private static readonly Regex PhonePattern = PhoneRegex();
    private static readonly Regex CreditCardPattern = CreditCardRegex();
    private static readonly Regex AccountNumberPattern = AccountNumberRegex();
    private static readonly Regex RoutingNumberPattern = RoutingNumberRegex();
    private static readonly Regex TaxIdPattern = TaxIdRegex();
    private static readonly Regex AccessTokenPattern = AccessTokenRegex();
    private static readonly Regex ApiKeyPattern = ApiKeyRegex();

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var message = logEvent.MessageTemplate.Text;
        if (message.Length == 0)
        {
            return;
        }

        // The snapshot lets properties be replaced while iterating without changing the collection
        // being enumerated.
        foreach (var prop in logEvent.Properties.ToList())
        {
            var value = prop.Value.ToString();
            var redactedValue = RedactPii(value);
            if (redactedValue != value)
            {
                // A redacted property becomes a plain string, losing any structure the original
                // value had.
                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(prop.Key, redactedValue));
            }
        }
    }

    public static string RedactPii(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value ?? string.Empty;
        }

        var result = value;
        result = EmailPattern.Replace(result, RedactedText);
        result = SsnPattern.Replace(result, RedactedText);
        result = PhonePattern.Replace(result, RedactedText);
        result = CreditCardPattern.Replace(result, RedactedText);
        // The lambda reads the same string the regex scans, so match.Index lines up with the text
        // it inspects.
        var accountInput = result;
        result = AccountNumberPattern.Replace(accountInput, match =>
        {
            // The window is up to 20 characters before the match, clipped at the string start.
            // Example: in "acct 12345678" the match is at index 5, so Substring(0, 5) gives "acct
            // ", which contains "acct".
            var context = accountInput.Substring(Math.Max(0, match.Index - 20), Math.Min(20, match.Index));
            if (context.Contains("account", StringComparison.OrdinalIgnoreCase) ||
                context.Contains("acct", StringComparison.OrdinalIgnoreCase))
            {
                return RedactedText;
            }
            return match.Value;
        });
        var routingInput = result;
        // A 9-digit run also fits the 8–17 digit account pattern, so this step only sees such runs
        // that lacked an account keyword.
        result = RoutingNumberPattern.Replace(routingInput, match =>
        {
            var context = routingInput.Substring(Math.Max(0, match.Index - 20), Math.Min(20, match.Index));
            if (context.Contains("routing", StringComparison.OrdinalIgnoreCase) ||
                context.Contains("aba", StringComparison.OrdinalIgnoreCase))
            {
                return RedactedText;
            }
            return match.Value;
        });
        result = TaxIdPattern.Replace(result, RedactedText);
        // "$1" puts back the captured key and separator, so "api_key=abc123" becomes
        // "api_key=[REDACTED]".
        result = AccessTokenPattern.Replace(result, "$1[REDACTED]");
        result = ApiKeyPattern.Replace(result, "$1[REDACTED]");

        return result;
    }

    [GeneratedRegex(@"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}", RegexOptions.Compiled)]
    private static partial Regex EmailRegex();

    [GeneratedRegex(@"\b\d{3}-\d{2}-\d{4}\b", RegexOptions.Compiled)]
    private static partial Regex SsnRegex();

    [GeneratedRegex(@"\b(?:\+?1[-.\s]?)?\(?\d{3}\)?[-.\s]?\d{3}[-.\s]?\d{4}\b", RegexOptions.Compiled)]
    private static partial Regex PhoneRegex();

    /// <summary>
    /// Three or four groups of four digits plus a final 1–4 digits allow 13 to 20 digits. For
    /// example, "4111 1111 1111 1111" is three "4111 "-style groups followed by "1111".
    /// </summary>
    [GeneratedRegex(@"\b(?:\d{4}[-\s]?){3,4}\d{1,4}\b", RegexOptions.Compiled)]
    private static partial Regex CreditCardRegex();

    [GeneratedRegex(@"\b\d{8,17}\b", RegexOptions.Compiled)]
    private static partial Regex AccountNumberRegex();

    [GeneratedRegex(@"\b\d{9}\b", RegexOptions.Compiled)]
    private static partial Regex RoutingNumberRegex();

    [GeneratedRegex(@"\b\d{2}-\d{7}\b", RegexOptions.Compiled)]
    private static partial Regex TaxIdRegex();

    /// <summary>
    /// The key may be quoted, as in "access_token": "xyz". The value ends at the first character
    /// outside letters, digits, underscore and hyphen.
    /// </summary>
    [GeneratedRegex(@"(access[-_]?token[""']?\s*[:=]\s*[""']?)[a-zA-Z0-9_-]+", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    private static partial Regex AccessTokenRegex();

    [GeneratedRegex(@"(api[-_]?key[""']?\s*[:=]\s*[""']?)[a-zA-Z0-9_-]+", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    private static partial Regex ApiKeyRegex();
}
