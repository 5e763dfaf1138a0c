/*
 * Positional enrichment outcome for a payee, where the business, its type and the suggested
 * category are nullable.
 */
namespace RenlaRa.Application.AI.DTOs;

public record PayeeEnrichmentResult(
  string OriginalPayee,
  string? IdentifiedBusiness,
  string? BusinessType,
  string? SuggestedCategory,
  decimal Confidence,
  string Source
);
