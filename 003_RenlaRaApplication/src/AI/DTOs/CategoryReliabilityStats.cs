/*
 * Immutable per-category correct and incorrect counts, with a reliability value set by its
 * creator.
 */
namespace RenlaRa.Application.AI.DTOs;

public record CategoryReliabilityStats
{
  public required string CategoryName { get; init; }
  public required int CorrectCount { get; init; }
  public required int IncorrectCount { get; init; }
  public required decimal Reliability { get; init; }
}
