namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Result of an NSI merchant lookup.
/// </summary>
public sealed record NSIMerchantLookupResult
{
  /// <summary>
  /// The matched NSI merchant entry.
  /// </summary>
  public required NSIMerchantEntry Merchant { get; init; }

  /// <summary>
  /// Confidence score (0.0–1.0).
  /// </summary>
  public required decimal Confidence { get; init; }

  /// <summary>
  /// The type of match found.
  /// </summary>
  public required NSIMatchType MatchType { get; init; }

  /// <summary>
  /// The text that was matched against.
  /// </summary>
  public required string MatchedText { get; init; }
}
