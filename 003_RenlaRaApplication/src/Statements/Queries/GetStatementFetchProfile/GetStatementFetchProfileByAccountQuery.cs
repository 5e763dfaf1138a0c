/*
 * Asks for the fetch profile of one account by its raw GUID, or null when none exists.
 */
using MediatR;
using RenlaRa.Application.Statements.DTOs;

namespace RenlaRa.Application.Statements.Queries.GetStatementFetchProfile;

public record GetStatementFetchProfileByAccountQuery(Guid AccountId) : IRequest<StatementFetchProfileDto?>;
