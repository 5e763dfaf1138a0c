using System.Text.RegularExpressions;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Domain.Banking.Specifications;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Transactions.Coordinators;

public class SplitTransactionCoordinator(
	IMediator mediator,
	ITransactionProcessorService processorService,
	ILogger<SplitTransactionCoordinator> logger) : ISplitTransactionCoordinator
{
	private readonly IMediator _mediator = mediator;
	private readonly ITransactionProcessorService _processorService = processorService;
	private readonly ILogger<SplitTransactionCoordinator> _logger = logger;

	// Minimum lines for a split transaction
	private const int MinimumSplitLines = 2;

	// Tolerance for rounding errors when validating split amounts
	private static readonly decimal RoundingTolerance = 0.02m;

	/// <summary>
	/// Validates that split transaction lines balance to the parent amount.
	/// </summary>
	public SplitValidationResult Validate(decimal totalAmount, IReadOnlyList<SplitLineRequest> lines, bool allowSingleLine = false)
	{
		if (lines.Count == 0)
		{
			return SplitValidationResult.Invalid(
				"Split transaction must have at least one line.",
				0);
		}

		// UI mode allows 1 line in progress; API mode requires 2+
		int minimumLines = allowSingleLine ? 1 : MinimumSplitLines;
		// A single line fails here only when allowSingleLine is false, but the message always says
		// two lines because that is the only case that can reach it.
		if (lines.Count < minimumLines)
		{
			return SplitValidationResult.Invalid(
				"Split transaction must have at least two lines.",
				0);
		}

		// Zero is checked after the line counts, so an empty or too-short list reports its count
		// error even when the total is also zero.
		if (totalAmount == 0)
		{
			return SplitValidationResult.Invalid(
				"Transaction amount cannot be zero.",
				0);
		}

		decimal splitSum = lines.Sum(l => l.Amount);

		// Allow small rounding differences
		decimal difference = totalAmount - splitSum;

		// Rounding tolerance is inclusive: a 100.00 total with lines summing to 99.98 passes and
		// returns a difference of 0.02, while 99.97 fails.
		if (Math.Abs(difference) <= RoundingTolerance)
		{
			// A valid result still carries the signed leftover (total minus sum), so the caller
			// can see the rounding difference it accepted.
			return SplitValidationResult.Valid(difference);
		}

		_logger.LogDebug(
			"Split validation failed: Total={Total}, Sum={Sum}, Difference={Difference}",
			totalAmount,
			splitSum,
			difference);

		return SplitValidationResult.Invalid(
			$"Split amounts do not balance. Difference: {difference:C}",
			difference);
	}

	/// <summary>
	/// Gets a category suggestion for a split line item based on its description.
	/// Uses the same categorization logic as regular transactions.
	/// </summary>
	public async Task<TransactionSuggestion> CategorizeSplitItemAsync(
		string description,
		Guid accountId,
		DateOnly transactionDate,
		CancellationToken ct = default)
	{
		if (string.IsNullOrWhiteSpace(description))
		{
			return TransactionSuggestion.Empty;
		}

		try
		{
			// Clean up the description - remove common noise like order numbers, transaction codes
			string cleanedDescription = CleanDescription(description);

			// Create a synthetic pending transaction for categorization
			var syntheticTransaction = new PendingTransactionDto
			{
				Id = Guid.NewGuid(),
				AccountId = accountId,
				Date = transactionDate.ToDateTime(TimeOnly.MinValue),
				Amount = -1m, // Placeholder - we're just getting a category suggestion
				PayeeName = cleanedDescription,
				MerchantName = cleanedDescription,
				Status = "ForReview"
			};

			// Any failure, including cancellation surfacing as an exception, is logged and turned
			// into an empty suggestion, so one bad line never fails the whole batch.
			return await _processorService.GetSuggestionAsync(syntheticTransaction, ct);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to get category suggestion for split item '{Description}'", description);
			return TransactionSuggestion.Empty;
		}
	}

	/// <summary>
	/// Batch categorize multiple split line items.
	/// For Amazon orders, first attempts to match the Amazon category to an RenlaRa category.
	/// </summary>
	public async Task<IReadOnlyList<TransactionSuggestion>> CategorizeSplitBatchAsync(
		IReadOnlyList<SplitLineRequest> items,
		Guid accountId,
		DateOnly transactionDate,
		CancellationToken ct = default,
		IProgress<SplitCategorizationProgress>? progress = null)
	{
		var results = new List<TransactionSuggestion>();
		int processed = 0;

		// Load categories once for Amazon category matching
		IReadOnlyList<CategorySummaryDto>? categories = null;
		// Categories are fetched only when some line has a shop category and no category chosen
		// yet; if the fetch fails, categories stays null and those lines use regular
		// categorization.
		if (items.Any(i => !string.IsNullOrEmpty(i.AmazonCategory) && !i.CategoryId.HasValue))
		{
			try
			{
				categories = await _mediator.Send(
					new GetAllCategoriesQuery(IncludeHidden: false),
					ct);
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Failed to load categories for Amazon matching");
			}
		}

		foreach (var item in items)
		{
			// Stopping early returns fewer results than items, so callers must not assume results
			// line up one-to-one with the whole input.
			if (ct.IsCancellationRequested)
			{
				_logger.LogDebug("Split categorization cancelled after {Count} items", processed);
				break;
			}

			processed++;

			// Report progress
			progress?.Report(new SplitCategorizationProgress
			{
				Current = processed,
				Total = items.Count,
				CurrentDescription = item.Description
			});

			// If user already specified category, use it directly
			if (item.CategoryId.HasValue)
			{
				// A category the user already chose wins over any shop category or lookup, at full
				// confidence.
				results.Add(new TransactionSuggestion
				{
					SuggestedCategoryId = item.CategoryId,
					Confidence = 1.0m,
					Source = SuggestionSource.History // User's choice is like history
				});
				continue;
			}

			// For Amazon items with an Amazon category, try to map to RenlaRa category
			if (!string.IsNullOrEmpty(item.AmazonCategory) && categories != null)
			{
				var amazonMatch = MatchAmazonCategory(item.AmazonCategory, categories);
				if (amazonMatch != null)
				{
					results.Add(amazonMatch);
					continue;
				}

				// No match found - create a new category under Shopping parent
				var newCategory = await CreateCategoryFromAmazonAsync(item.AmazonCategory, ct);
				if (newCategory != null)
				{
					results.Add(newCategory);
					// Refresh categories list so subsequent items can match the new one
					try
					{
						// Reloading lets a later line with the same shop category match the
						// category just created instead of creating a duplicate.
						categories = await _mediator.Send(
							new GetAllCategoriesQuery(IncludeHidden: false),
							ct);
					}
					catch
					{
						// Continue with stale category list
					}
					continue;
				}
			}

			// Fall back to regular categorization
			var suggestion = await CategorizeSplitItemAsync(item.Description, accountId, transactionDate, ct);
			results.Add(suggestion);
		}

		_logger.LogInformation("Categorized {Count} split items, {Categorized} got suggestions",
			results.Count,
			results.Count(r => r.SuggestedCategoryId.HasValue));

		return results;
	}

	/// <summary>
	/// Tries to match an Amazon category name to an RenlaRa category.
	/// Uses fuzzy name matching since Amazon and RenlaRa use different category systems.
	/// </summary>
	private TransactionSuggestion? MatchAmazonCategory(string amazonCategory, IReadOnlyList<CategorySummaryDto> categories)
	{
		string normalizedAmazon = NormalizeForMatching(amazonCategory);
		if (string.IsNullOrWhiteSpace(normalizedAmazon))
			return null;

		// First, try known mappings
		var knownMappings = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			["Kitchen"] = ["Kitchen", "Kitchen Supplies", "Household"],
			["Health and Beauty"] = ["Health", "Wellness", "Personal Care", "Beauty"],
			["Pet Products"] = ["Pet", "Pet Supplies"],
			["Grocery"] = ["Groceries", "Grocery", "Food"],
			["Personal Computer"] = ["Computer", "Electronics", "Technology"],
			["Home"] = ["Home", "Household", "Home Improvement"],
			["Apparel"] = ["Clothing", "Apparel", "Shopping"],
			["Sports"] = ["Sports", "Recreation", "Fitness"],
			["Office Product"] = ["Office", "Office Supplies"],
			["Toy"] = ["Toys", "Entertainment", "Kids"],
			["Baby Product"] = ["Baby", "Kids", "Children"],
			["Automotive"] = ["Auto", "Automotive", "Vehicle"],
			["Tools"] = ["Tools", "Hardware", "Home Improvement"],
			["Lawn and Garden"] = ["Garden", "Lawn", "Home Improvement"],
			["Electronics"] = ["Electronics", "Technology", "Computer"],
			["Book"] = ["Books", "Education", "Reading"],
			["Beauty"] = ["Beauty", "Personal Care", "Health"],
			["Shoes"] = ["Clothing", "Shoes", "Apparel", "Shopping"],
			["Luggage"] = ["Travel", "Luggage", "Shopping"],
			["Musical Instruments"] = ["Music", "Entertainment", "Hobbies"],
			["Video Games"] = ["Entertainment", "Gaming", "Software"],
			["Software"] = ["Software", "Computer", "Technology"],
		};

		// The lookup uses the raw shop category, not the normalized one, so the keys must match
		// the incoming names (ignoring case).
		if (knownMappings.TryGetValue(amazonCategory, out var knownTerms))
		{
			foreach (var term in knownTerms)
			{
				// Terms are tried in array order and the first category containing the term in its
				// name or full path wins; unlike fuzzy matching, this pass does not restrict to
				// the Expense type.
				var knownMatch = categories.FirstOrDefault(c =>
					c.Name.Contains(term, StringComparison.OrdinalIgnoreCase) ||
					(c.FullPath?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false));

				if (knownMatch != null)
				{
					_logger.LogDebug("Matched Amazon category '{AmazonCat}' to '{OLCat}' via known mapping",
						amazonCategory, knownMatch.FullPath ?? knownMatch.Name);

					return new TransactionSuggestion
					{
						SuggestedCategoryId = knownMatch.Id,
						SuggestedCategoryName = knownMatch.Name,
						SuggestedCategoryPath = knownMatch.FullPath,
						Confidence = 0.85m,
						Source = SuggestionSource.AmazonCategory,
						Reasoning = $"Amazon category \"{amazonCategory}\" matched to \"{knownMatch.FullPath}\""
					};
				}
			}
		}

		// Fall back to fuzzy matching - but require higher threshold
		var normalizedWords = normalizedAmazon.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		CategorySummaryDto? bestMatch = null;
		int bestScore = 0;

		// Only match expense categories (Amazon is all purchases)
		foreach (var category in categories.Where(c => c.Type == "Expense"))
		{
			var normalizedCat = NormalizeForMatching(category.Name);
			var catWords = normalizedCat.Split(' ', StringSplitOptions.RemoveEmptyEntries);

			// Check for exact match first
			if (normalizedCat.Equals(normalizedAmazon, StringComparison.OrdinalIgnoreCase))
			{
				bestMatch = category;
				bestScore = 100;
				break;
			}

			// Score based on word overlap
			int matchingWords = normalizedWords.Count(aw =>
				catWords.Any(cw => cw.StartsWith(aw, StringComparison.OrdinalIgnoreCase) ||
								   aw.StartsWith(cw, StringComparison.OrdinalIgnoreCase)));

			// Require at least half of the Amazon category words to match
			int requiredScore = normalizedWords.Length > 1 ? 50 : 50;
			// Integer percentage: one of three shop words overlapping gives 33 and fails; two of
			// three gives 66.
			int score = normalizedWords.Length > 0 ? (matchingWords * 100) / normalizedWords.Length : 0;

			// Bonus: if the category name contains most of the Amazon category words
			if (normalizedCat.Contains(normalizedAmazon, StringComparison.OrdinalIgnoreCase) ||
				normalizedAmazon.Contains(normalizedCat, StringComparison.OrdinalIgnoreCase))
			{
				// A substring match in either direction lifts the score to at least 70, which
				// passes the threshold but stays below the 80 needed for 0.85 confidence.
				score = Math.Max(score, 70);
			}

			// Strictly greater keeps the earliest category when scores tie.
			if (score > bestScore && score >= requiredScore)
			{
				bestScore = score;
				bestMatch = category;
			}
		}

		if (bestMatch != null)
		{
			_logger.LogDebug("Matched Amazon category '{AmazonCat}' to '{OLCat}' (score: {Score})",
				amazonCategory, bestMatch.FullPath ?? bestMatch.Name, bestScore);

			return new TransactionSuggestion
			{
				SuggestedCategoryId = bestMatch.Id,
				SuggestedCategoryName = bestMatch.Name,
				SuggestedCategoryPath = bestMatch.FullPath,
				Confidence = bestScore >= 80 ? 0.85m : 0.70m,
				Source = SuggestionSource.AmazonCategory,
				Reasoning = $"Amazon category \"{amazonCategory}\" matched to \"{bestMatch.FullPath}\""
			};
		}

		_logger.LogDebug("No RenlaRa category match for Amazon category '{AmazonCat}'", amazonCategory);
		return null;
	}

	/// <summary>
	/// Creates a new RenlaRa category from an Amazon category, parented under "Shopping".
	/// </summary>
	private async Task<TransactionSuggestion?> CreateCategoryFromAmazonAsync(string amazonCategory, CancellationToken ct)
	{
		try
		{
			// Find Shopping parent category
			var allCategories = await _mediator.Send(
				new GetAllCategoriesQuery(IncludeHidden: false),
				ct);

			// The first category named "Shopping" becomes the parent; with none, the new category
			// is created at the root.
			var shoppingParent = allCategories.FirstOrDefault(c =>
				c.Name.Equals("Shopping", StringComparison.OrdinalIgnoreCase));

			// Create the new category
			var categoryId = await _mediator.Send(
				new CreateCategoryCommand(new CreateCategoryRequest
				{
					Name = amazonCategory,
					Type = CategoryType.Expense,
					UsageType = CategoryUsageType.Personal,
					ParentId = shoppingParent?.Id
				}),
				ct);

			// Path uses ':' between parent and child, for example "Shopping:Luggage".
			string categoryPath = shoppingParent != null
				? $"{shoppingParent.FullPath}:{amazonCategory}"
				: amazonCategory;

			_logger.LogInformation(
				"Created new category '{Category}' from Amazon category (parent: {Parent})",
				categoryPath, shoppingParent?.Name ?? "root");

			return new TransactionSuggestion
			{
				SuggestedCategoryId = categoryId,
				SuggestedCategoryName = amazonCategory,
				SuggestedCategoryPath = categoryPath,
				Confidence = 0.80m,
				Source = SuggestionSource.AmazonCategory,
				Reasoning = $"Created new category from Amazon category \"{amazonCategory}\""
			};
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to create category from Amazon category '{AmazonCat}'", amazonCategory);
			return null;
		}
	}

	/// <summary>
	/// Normalizes a category name for matching by removing common suffixes and filler words.
	/// </summary>
	private static string NormalizeForMatching(string name)
	{
		// Remove common Amazon/shopping suffixes and connectors
		var normalized = name
			.Replace("Products", "", StringComparison.OrdinalIgnoreCase)
			.Replace("Product", "", StringComparison.OrdinalIgnoreCase)
			.Replace("Supplies", "", StringComparison.OrdinalIgnoreCase)
			.Replace("Supply", "", StringComparison.OrdinalIgnoreCase)
			.Replace(" and ", " ", StringComparison.OrdinalIgnoreCase)
			.Replace(" & ", " ", StringComparison.OrdinalIgnoreCase)
			.Replace(" - ", " ", StringComparison.OrdinalIgnoreCase)
			.Trim();

		// Collapse multiple spaces
		return Regex.Replace(normalized, @"\s+", " ").Trim();
	}

	/// <summary>
	/// Cleans up a transaction description for better categorization.
	/// </summary>
	private static string CleanDescription(string description)
	{
		string cleaned = AmazonItemDescriptionCleaner.Clean(description);

		// When the shop-specific cleaner leaves under five characters, cleaning restarts from the
		// raw description.
		if (cleaned.Length < 5)
		{
			cleaned = description;
		}

		// For names that end with ellipsis (...), remove it - indicates truncation
		if (cleaned.EndsWith("..."))
		{
			cleaned = cleaned[..^3].TrimEnd();
		}

		// For names like "Amazon-92 x 26 Inch Adjustable..." - stop at noise markers
		int pipeIndex = cleaned.IndexOf('|');
		// A cut point within the first five characters is ignored so the result keeps a usable
		// prefix.
		if (pipeIndex > 5)
		{
			cleaned = cleaned[..pipeIndex].TrimEnd();
		}

		// Stop at size descriptors that are really noise
		// e.g., "Desk, 92 x 26 Inch" -> "Desk"
		int commaIndex = cleaned.IndexOf(',');
		// The comma must leave at least one character after it; only a digit or a Pack, Set or Box
		// word after it marks measurement noise.
		if (commaIndex > 5 && commaIndex < cleaned.Length - 1)
		{
			// If after the comma it's a measurement, truncate
			string afterComma = cleaned[(commaIndex + 1)..].TrimStart();
			if (afterComma.Length > 0 && (char.IsDigit(afterComma[0]) ||
				afterComma.StartsWith("Pack", StringComparison.OrdinalIgnoreCase) ||
				afterComma.StartsWith("Set", StringComparison.OrdinalIgnoreCase) ||
				afterComma.StartsWith("Box", StringComparison.OrdinalIgnoreCase)))
			{
				cleaned = cleaned[..commaIndex].TrimEnd();
			}
		}

		// Remove product/part codes (alphanumeric strings that look like SKUs)
		cleaned = Regex.Replace(cleaned, @"\b[A-Z]{1,4}[-]?\d{3,}\b", "", RegexOptions.IgnoreCase).Trim();
		cleaned = Regex.Replace(cleaned, @"\(\d+x?\)", "").Trim(); // Remove (2x), (3), etc.
		cleaned = Regex.Replace(cleaned, @"\(\d+\s*(?:Count|Pack|ct|oz|fl oz|ml|lb|kg)\)", "", RegexOptions.IgnoreCase).Trim();
		cleaned = Regex.Replace(cleaned, @"\b\d+\s*(?:Count|Pack|ct)\b", "", RegexOptions.IgnoreCase).Trim();

		// Remove long parenthetical content (technical specs usually in parentheses)
		if (cleaned.Length > 30)
		{
			int parenStart = cleaned.IndexOf('(');
			// Text before a parenthesis is kept only when it has more than ten characters, so a
			// short name is not cut to almost nothing.
			if (parenStart > 10)
			{
				// Keep text before parenthesis if we have enough
				cleaned = cleaned[..parenStart].TrimEnd();
			}
		}

		// Collapse multiple spaces
		cleaned = Regex.Replace(cleaned, @"\s{2,}", " ").Trim();

		// If still too long, take just the first meaningful part
		if (cleaned.Length > 45)
		{
			// Cuts at the last space at or before index 45, and only if that leaves more than 15
			// characters; otherwise the long text stays.
			int lastSpace = cleaned.LastIndexOf(' ', 45);
			if (lastSpace > 15)
			{
				cleaned = cleaned[..lastSpace].TrimEnd();
			}
		}

		// If cleaning left under five characters, fall back to the raw description, truncated to
		// 40 characters when longer.
		return cleaned.Length >= 5 ? cleaned : (description.Length > 40 ? description[..40].TrimEnd() : description);
	}
}
