/*
 * Empty MediatR request whose handler yields a GetHealthCheckResult.
 */
using MediatR;

namespace RenlaRa.Application.Marketplace.Queries.GetHealthCheck;

public record GetHealthCheckQuery : IRequest<GetHealthCheckResult>;
