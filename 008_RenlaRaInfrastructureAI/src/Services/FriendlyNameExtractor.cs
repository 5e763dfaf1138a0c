/*
 * Decides whether a bank transaction description is noisy enough to send to the local LLM service
 * for a cleaner name. The single and batch methods share the same gate: blank or clean-looking
 * text is skipped, the service is initialized on demand when its model exists but it is not ready,
 * and the work stops if it is still not ready. The batch method removes duplicates, reports
 * progress, and keeps one item's failure from stopping the rest.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Infrastructure.AI.LocalLlama;
using System.Text.RegularExpressions;

namespace RenlaRa.Infrastructure.AI.Services;

/// <summary>
/// Uses local LLM to extract clean merchant/payee names from noisy bank descriptions
/// </summary>
public class FriendlyNameExtractor : IFriendlyNameExtractor
{
    private readonly ILocalLlamaService _llamaService;
    private readonly ILogger<FriendlyNameExtractor> _logger;

    public FriendlyNameExtractor(ILocalLlamaService llamaService, ILogger<FriendlyNameExtractor> logger)
    {
        _llamaService = llamaService;
        _logger = logger;
    }

    /// <summary>
    /// Returns null for blank input, clean-looking input, an unavailable service or any exception;
    /// otherwise it returns whatever the service returns, which may itself be null.
    /// </summary>
    public async Task<string?> ExtractFriendlyNameAsync(string rawDescription, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(rawDescription))
            return null;

        // Skip if already looks clean
        if (LooksLikeCleanName(rawDescription))
        {
            _logger.LogDebug("Skipping extraction - '{RawDescription}' already looks clean", rawDescription);
            return null; // Already clean, no need to extract
        }

        try
        {
            // Initialization is tried only when a model exists; if the service is still not ready
            // afterwards, the check below returns null.
            if (!_llamaService.IsReady && _llamaService.ModelExists)
                await _llamaService.InitializeAsync(ct);

            if (!_llamaService.IsReady)
            {
                _logger.LogDebug("Local LLM not available for friendly name extraction");
                return null;
            }

            return await _llamaService.ExtractFriendlyNameAsync(rawDescription, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to extract friendly name from: {RawDescription}", rawDescription);
            return null;
        }
    }

    /// <summary>
    /// The result has keys only for distinct noisy descriptions, so clean, blank and repeated
    /// entries never appear. An unavailable service yields an empty dictionary. Unlike the
    /// single-item method, an exception from InitializeAsync reaches the caller, and cancellation
    /// between items throws instead of returning partial results.
    /// </summary>
    public async Task<Dictionary<string, string?>> ExtractFriendlyNamesAsync(
        IReadOnlyList<string> rawDescriptions,
        IProgress<(int completed, int total, string description)>? progress = null,
        CancellationToken ct = default)
    {
        var results = new Dictionary<string, string?>();

        if (rawDescriptions.Count == 0)
            return results;

        // Get unique descriptions that need processing
        var toProcess = rawDescriptions
            .Where(d => !string.IsNullOrWhiteSpace(d) && !LooksLikeCleanName(d))
            .Distinct()
            .ToList();

        _logger.LogInformation("Extracting friendly names for {Count} unique descriptions (of {Total} provided)",
            toProcess.Count, rawDescriptions.Count);

        if (!_llamaService.IsReady && _llamaService.ModelExists)
            await _llamaService.InitializeAsync(ct);

        if (!_llamaService.IsReady)
        {
            _logger.LogWarning("Local LLM not available - skipping friendly name extraction");
            return results; // Return empty dictionary
        }

        // Counts every item attempted, including failures, so with three items the reports are
        // (0,3,a), (1,3,b), (2,3,c) and then (3,3,"Done").
        var completed = 0;
        foreach (var rawDescription in toProcess)
        {
            ct.ThrowIfCancellationRequested();

            // Report progress BEFORE processing (so we show what we're CURRENTLY working on)
            progress?.Report((completed, toProcess.Count, rawDescription));

            try
            {
                var friendlyName = await _llamaService.ExtractFriendlyNameAsync(rawDescription, ct);
                results[rawDescription] = friendlyName;

                if (friendlyName != null)
                    _logger.LogDebug("Extracted '{FriendlyName}' from '{RawDescription}'", friendlyName, rawDescription);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to extract friendly name from: {RawDescription}", rawDescription);
                // The key is still stored with a null value, and the loop goes on to the next
                // description.
                results[rawDescription] = null;
            }

            completed++;
        }

        // Final progress update
        progress?.Report((completed, toProcess.Count, "Done"));

        // Only non-null values count as successes, so items the service declined and items that
        // failed are both excluded.
        var successCount = results.Count(r => r.Value != null);
        _logger.LogInformation("Extracted {SuccessCount} friendly names out of {TotalCount} processed",
            successCount, toProcess.Count);

        return results;
    }

    /// <summary>
    /// A true result means the text is skipped, and strings shorter than 3 characters always count
    /// as clean.
    /// </summary>
    private static bool LooksLikeCleanName(string description)
    {
        if (string.IsNullOrWhiteSpace(description) || description.Length < 3)
            return true;

        // Check for obvious bank noise patterns
        var hasTransactionNumbers = System.Text.RegularExpressions.Regex.IsMatch(description, @"\d{6,}"); // 6+ consecutive digits
        var hasDates = System.Text.RegularExpressions.Regex.IsMatch(description, @"\d{1,2}/\d{1,2}"); // MM/DD
        var hasPhoneOrRef = System.Text.RegularExpressions.Regex.IsMatch(description, @"\d{3}-\d{3}-\d{4}"); // Phone
        // A word longer than 3 characters that contains a letter and has no lowercase letters
        // counts as noise, so "AMAZON MKTPLACE" is noisy while "Shell Gas" is not.
        var hasCapitalizedWord = description.Split(' ').Any(w =>
            w.Length > 3 && w == w.ToUpperInvariant() && w.Any(char.IsLetter)); // ALL CAPS word
        // Matches a lowercase letter directly followed by an uppercase one, as in "PayPal".
        var hasNoSpaces = System.Text.RegularExpressions.Regex.IsMatch(description, @"[a-z][A-Z]"); // camelCase
        var hasNoWordBoundaries = description.Split(' ').Any(w =>
            w.Length > 15 && w.All(char.IsLetter)); // Very long unbroken word

        // Looks like bank noise, so it is not clean
        if (hasTransactionNumbers || hasDates || hasPhoneOrRef || hasCapitalizedWord || hasNoSpaces || hasNoWordBoundaries)
            return false;

        // Looks clean if it's short and made up mostly of letters and spaces
        if (description.Length <= 30)
        {
            var letterCount = description.Count(char.IsLetter);
            var spaceCount = description.Count(c => c == ' ');
            // For "Joe's Cafe 2" (12 characters), 8 letters and 2 spaces give 10/12 ≈ 0.83, which
            // is at least 0.8, so the text counts as clean.
            if ((letterCount + spaceCount) / (double)description.Length >= 0.8) // 80% letters/spaces
                return true;
        }

        // A description longer than 30 characters counts as noisy even when it passes every noise
        // check.
        return false;
    }
}
