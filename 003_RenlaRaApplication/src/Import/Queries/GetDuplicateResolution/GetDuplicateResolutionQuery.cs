/*
 * Request for the stored duplicate resolution that matches one account, normalized payee and
 * amount.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.Import.Queries.GetDuplicateResolution;

public record GetDuplicateResolutionQuery(
    Guid AccountId,
    string NormalizedPayee,
    decimal Amount) : IQuery<DuplicateResolutionDto?>;
