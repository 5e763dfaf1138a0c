/*
 * Flat read model of one instance setting, including its encryption flag.
 */
namespace RenlaRa.Application.Settings.InstanceSettings.DTOs;

public sealed record InstanceSettingDto(
    string Category,
    string Key,
    string Value,
    string ValueType,
    bool IsEncrypted);
