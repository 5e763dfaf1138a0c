/*
 * MediatR request carrying a transaction's id, account, amount and date, answered with a read-only
 * list of duplicate-candidate DTOs.
 */
using MediatR;
using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Queries;

public record FindDuplicateCandidatesQuery(
    Guid SourceTransactionId,
    Guid AccountId,
    decimal Amount,
    DateOnly Date)
    : IRequest<IReadOnlyList<DuplicateCandidateDto>>;
