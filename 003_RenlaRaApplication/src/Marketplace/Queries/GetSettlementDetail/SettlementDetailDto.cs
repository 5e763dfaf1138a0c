/*
 * Groups one settlement summary with its line DTOs. Lines defaults to empty, while Settlement has
 * no real default.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;

public record SettlementDetailDto
{
    public SettlementDto Settlement { get; init; } = null!;
    public IReadOnlyList<SettlementLineDto> Lines { get; init; } = [];
}
