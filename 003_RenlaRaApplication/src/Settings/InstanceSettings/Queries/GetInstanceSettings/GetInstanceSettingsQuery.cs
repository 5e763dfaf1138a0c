/*
 * Reads every instance setting through the repository and returns them as a list of DTOs carrying
 * category, key, value, value type and the encryption flag; the query is dispatched through
 * MediatR to this handler.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Settings.InstanceSettings.DTOs;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Application.Settings.InstanceSettings.Queries.GetInstanceSettings;

public record GetInstanceSettingsQuery : IQuery<IReadOnlyList<InstanceSettingDto>>;

public class GetInstanceSettingsQueryHandler : IRequestHandler<GetInstanceSettingsQuery, IReadOnlyList<InstanceSettingDto>>
{
    private readonly IInstanceSettingRepository _repository;

    public GetInstanceSettingsQueryHandler(IInstanceSettingRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<InstanceSettingDto>> Handle(GetInstanceSettingsQuery query, CancellationToken cancellationToken)
    {
        var settings = await _repository.GetAllAsync(cancellationToken);
        // Values are copied exactly as stored, so nothing here decrypts entries whose IsEncrypted
        // flag is set; the list is materialized before it is returned.
        return settings.Select(e => new InstanceSettingDto(
            e.Category,
            e.Key,
            e.Value,
            e.ValueType,
            e.IsEncrypted
        )).ToList();
    }
}
