/*
 * Immutable record linking a normalized payee to a category and business type, plus confidence,
 * learn count and timestamps.
 */
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Represents a learned categorization for a payee
/// </summary>
public record LearnedCategorization
{
  /// <summary>
  /// Defaults to an empty string rather than null when not set.
  /// </summary>
  public string NormalizedPayee { get; init; } = string.Empty;
  public CategoryId CategoryId { get; init; }
  public BusinessType BusinessType { get; init; }
  public decimal Confidence { get; init; }
  public int LearnCount { get; init; }
  public DateTime LastLearnedAt { get; init; }
  public DateTime CreatedAt { get; init; }
}
