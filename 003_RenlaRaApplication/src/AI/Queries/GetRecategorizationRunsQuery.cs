using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.AI.Queries;

/// <summary>Gets recent recategorization runs.</summary>
public record GetRecategorizationRunsQuery(int Count = 10)
    : IQuery<IReadOnlyList<RecategorizationRunDto>>;
