/*
 * Upserts one instance setting. It looks the setting up by category and key and creates it from
 * the command's values when none exists. Otherwise it overwrites the value, type and encryption
 * flag on the existing one. It then saves once through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Application.Settings.InstanceSettings.Commands.SetInstanceSetting;

public class SetInstanceSettingCommandHandler : IRequestHandler<SetInstanceSettingCommand>
{
    private readonly IInstanceSettingRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public SetInstanceSettingCommandHandler(
        IInstanceSettingRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(SetInstanceSettingCommand command, CancellationToken cancellationToken)
    {
        var existing = await _repository.GetByKeyAsync(command.Category, command.Key, cancellationToken);

        if (existing is null)
        {
            var created = InstanceSetting.Create(
                command.Category,
                command.Key,
                command.Value,
                command.ValueType,
                command.IsEncrypted);
            await _repository.AddAsync(created, cancellationToken);
        }
        else
        {
            // The stored flag is replaced by the command's IsEncrypted rather than kept, unlike
            // the passphrase-change path, which forces it to true.
            existing.UpdateValue(command.Value, command.ValueType, command.IsEncrypted);
            await _repository.UpdateAsync(existing, cancellationToken);
        }
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
