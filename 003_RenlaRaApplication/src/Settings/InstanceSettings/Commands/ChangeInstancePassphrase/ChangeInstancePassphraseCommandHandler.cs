/*
 * Applies a passphrase change in two steps. First, each listed setting is looked up by category
 * and key and its stored value is replaced. Then the single secret-meta record is created if
 * absent, or rotated to the new salt, cost parameters and verifier if present. Both steps go
 * through repositories that share the injected unit of work, and SaveChangesAsync is called once
 * at the end.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Application.Settings.InstanceSettings.Commands.ChangeInstancePassphrase;

public sealed class ChangeInstancePassphraseCommandHandler : IRequestHandler<ChangeInstancePassphraseCommand>
{
    private readonly IInstanceSettingRepository _settings;
    private readonly IInstanceSecretMetaRepository _meta;
    private readonly IUnitOfWork _unitOfWork;

    public ChangeInstancePassphraseCommandHandler(
        IInstanceSettingRepository settings,
        IInstanceSecretMetaRepository meta,
        IUnitOfWork unitOfWork)
    {
        _settings = settings;
        _meta = meta;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ChangeInstancePassphraseCommand command, CancellationToken cancellationToken)
    {
        foreach (var resetting in command.ReEncryptedSecrets)
        {
            var setting = await _settings.GetByKeyAsync(resetting.Category, resetting.Key, cancellationToken);
            // An entry whose category and key match no stored setting is skipped without error,
            // and the meta record is still written afterwards.
            if (setting is null) continue;
            // Keeps the setting's current value type and always marks it encrypted, whatever its
            // flag was before.
            setting.UpdateValue(resetting.NewValue, setting.ValueType, true);
            await _settings.UpdateAsync(setting, cancellationToken);
        }

        var meta = await _meta.GetAsync(cancellationToken);
        if (meta is null)
        {
            var newMeta = InstanceSecretMeta.Create(
                command.Salt,
                command.MemoryKb,
                command.Iterations,
                command.Parallelism,
                command.Verifier);
            await _meta.AddAsync(newMeta, cancellationToken);
        }
        else
        {
            meta.Rotate(
                command.Salt,
                command.MemoryKb,
                command.Iterations,
                command.Parallelism,
                command.Verifier);
            await _meta.UpdateAsync(meta, cancellationToken);
        }

        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
