using System.Text.RegularExpressions;

namespace RenlaRa.Infrastructure.AI.Gemini;

/// <summary>
/// The request surface differs per Gemini generation. Gemini 3 rejects request parameters
/// tuned for the older 2.5 API, notably a temperature below 1.0, so decoding parameters are
/// scoped to the generations that still accept them rather than sent unconditionally.
/// </summary>
internal static partial class GeminiModelCapabilities
{
    /// <summary>
    /// Whether the model owns its sampling: Gemini 3 is built around the default
    /// temperature of 1.0, so explicit decoding parameters are refused rather than honoured.
    /// </summary>
    public static bool UsesDefaultTemperature(string? model)
    {
        // Null or blank names are treated as older generations, so explicit decoding parameters
        // are still sent.
        if (string.IsNullOrWhiteSpace(model))
        {
            return false;
        }

        // Only a leading "gemini-" followed by digits counts, case-insensitively; "gemini-3-pro"
        // gives major 3, while a name with a prefix or no digits fails the match and returns
        // false.
        Match version = GeminiVersion().Match(model);
        return version.Success
            && int.Parse(version.Groups["major"].Value) >= 3;
    }

    [GeneratedRegex(@"^gemini-(?<major>\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex GeminiVersion();
}
