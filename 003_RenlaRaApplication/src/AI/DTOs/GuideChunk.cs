/*
 * Immutable positional record pairing one guide section's content with a float similarity score.
 */
namespace RenlaRa.Application.AI.DTOs;

public record GuideChunk(
  string GuideTitle,
  string GuideId,
  string SectionHeader,
  string Content,
  float Similarity
);
