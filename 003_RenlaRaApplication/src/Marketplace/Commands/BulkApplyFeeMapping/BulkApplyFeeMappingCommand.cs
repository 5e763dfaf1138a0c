/*
 * Requests assigning one category and line category to many settlement lines, optionally saving a
 * rule; the result reports mapped and skipped counts.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.BulkApplyFeeMapping;

public record BulkApplyFeeMappingCommand(
    List<Guid> SettlementLineIds,
    Guid CategoryId,
    SettlementLineCategory LineCategory,
    bool RememberRule = false,
    string? FeeDescription = null
) : ICommand<BulkApplyResult>;

public record BulkApplyResult(
    int MappedCount,
    int SkippedCount
);
