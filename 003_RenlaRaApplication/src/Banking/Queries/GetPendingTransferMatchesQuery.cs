using MediatR;
using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Query to get pending transfer match suggestions for review.
/// </summary>
/// <param name="AccountId">Optional filter by account ID.</param>
/// <param name="MinConfidence">Minimum confidence score to include (default 0).</param>
public record GetPendingTransferMatchesQuery(
    Guid? AccountId = null,
    int MinConfidence = 0) : IRequest<IReadOnlyList<TransferMatchSuggestionDto>>;
