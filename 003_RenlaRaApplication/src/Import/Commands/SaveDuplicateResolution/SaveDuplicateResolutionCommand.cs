/*
 * Carries a resolution for a suspected duplicate, identified by account, normalized payee and
 * amount, and yields the stored resolution's id.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Import.Commands.SaveDuplicateResolution;

public record SaveDuplicateResolutionCommand(
    Guid AccountId,
    string NormalizedPayee,
    decimal Amount,
    string Resolution,
    Guid? OriginalTransactionId = null,
    string? Note = null) : ICommand<Guid>;
