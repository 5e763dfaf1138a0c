/*
 * Creates the instance's secret-meta record from the command when the repository returns none, and
 * otherwise rotates the existing one to the new salt, cost parameters and verifier, then saves
 * once. It performs the same meta step as the passphrase change but leaves stored settings
 * untouched, so values encrypted earlier are not re-encrypted here.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Application.Settings.InstanceSettings.Commands.UpsertInstanceSecretMeta;

public class UpsertInstanceSecretMetaCommandHandler : IRequestHandler<UpsertInstanceSecretMetaCommand>
{
    private readonly IInstanceSecretMetaRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpsertInstanceSecretMetaCommandHandler(
        IInstanceSecretMetaRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpsertInstanceSecretMetaCommand command, CancellationToken cancellationToken)
    {
        // GetAsync takes no key, so the handler treats the metadata as a single record per
        // instance.
        var existing = await _repository.GetAsync(cancellationToken);

        if (existing is null)
        {
            var created = InstanceSecretMeta.Create(
                command.Salt,
                command.MemoryKb,
                command.Iterations,
                command.Parallelism,
                command.Verifier);
            await _repository.AddAsync(created, cancellationToken);
        }
        else
        {
            existing.Rotate(
                command.Salt,
                command.MemoryKb,
                command.Iterations,
                command.Parallelism,
                command.Verifier);
            await _repository.UpdateAsync(existing, cancellationToken);
        }
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
