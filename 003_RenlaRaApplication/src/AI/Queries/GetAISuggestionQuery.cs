using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Queries;

/// <summary>
/// Query to get AI categorization suggestions for a transaction.
/// </summary>
public record GetAISuggestionQuery(
	string PayeeName,
	decimal Amount,
	DateOnly Date,
	string? Memo = null,
	Guid? AccountId = null,
	string? AccountType = null) : MediatR.IRequest<CategorizationSuggestionDto?>;
