namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// A merchant entry from the NSI merchant data.
/// </summary>
public sealed record NSIMerchantEntry
{
  /// <summary>
  /// The display name of the business.
  /// </summary>
  public required string DisplayName { get; init; }

  /// <summary>
  /// Normalized name for matching.
  /// </summary>
  public required string NormalizedName { get; init; }

  /// <summary>
  /// Known aliases/abbreviations for this merchant.
  /// </summary>
  public required IReadOnlyList<string> Aliases { get; init; }

  /// <summary>
  /// The tax category this merchant maps to.
  /// </summary>
  public required string TaxCategory { get; init; }

  /// <summary>
  /// Identifier of the source file.
  /// </summary>
  public required string SourceFile { get; init; }

  /// <summary>
  /// Optional Wikidata ID for cross-referencing.
  /// </summary>
  public string? WikidataId { get; init; }
}
