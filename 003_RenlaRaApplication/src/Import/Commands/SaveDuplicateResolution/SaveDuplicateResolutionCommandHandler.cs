/*
 * Saves a duplicate resolution as an upsert. The resolution text is parsed, and a fingerprint is
 * built from the payee and rounded amount. A stored entry with that fingerprint for the account is
 * updated rather than a second one being created. Both paths persist through the unit of work and
 * return the entry's id.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Import.Commands.SaveDuplicateResolution;

public class SaveDuplicateResolutionCommandHandler : MediatR.IRequestHandler<SaveDuplicateResolutionCommand, Guid>
{
    private readonly IDuplicateResolutionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public SaveDuplicateResolutionCommandHandler(
        IDuplicateResolutionRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(SaveDuplicateResolutionCommand command, CancellationToken ct)
    {
        // Case is ignored, and an unknown name throws before the repository is touched.
        if (!Enum.TryParse<DuplicateResolutionType>(command.Resolution, ignoreCase: true, out var resolutionType))
        {
            throw new ArgumentException($"Invalid resolution type: {command.Resolution}");
        }

        // The sign is dropped and the amount rounded to whole units, so -12.40 and 12.4 both give
        // bucket 12 and the same fingerprint.
        var amountBucket = Math.Round(Math.Abs(command.Amount), 0);
        var fingerprint = DuplicateResolution.GenerateFingerprint(command.NormalizedPayee, amountBucket);

        var existing = await _repository.FindByFingerprintAsync(command.AccountId, fingerprint, ct);
        if (existing is not null)
        {
            existing.UpdateResolution(resolutionType);
            if (command.Note is not null)
            {
                // A null note leaves the existing note unchanged.
                existing.SetNote(command.Note);
            }

            await _repository.UpdateAsync(existing, ct);
            await _unitOfWork.SaveChangesAsync(ct);
            return existing.Id.Value;
        }

        TransactionId? transactionId = command.OriginalTransactionId.HasValue
            ? TransactionId.From(command.OriginalTransactionId.Value)
            : null;

        // Create receives the raw amount, not the rounded bucket.
        var resolution = DuplicateResolution.Create(
            command.AccountId,
            command.NormalizedPayee,
            command.Amount,
            resolutionType,
            transactionId,
            command.Note);

        await _repository.AddAsync(resolution, ct);
        await _unitOfWork.SaveChangesAsync(ct);

        return resolution.Id.Value;
    }
}
