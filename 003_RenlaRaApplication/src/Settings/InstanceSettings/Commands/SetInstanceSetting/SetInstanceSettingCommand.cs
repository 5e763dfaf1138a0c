/*
 * Request to store one setting value under a category and key, with its type and encryption flag.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Settings.InstanceSettings.Commands.SetInstanceSetting;

public record SetInstanceSettingCommand(
    string Category,
    string Key,
    string Value,
    string ValueType,
    bool IsEncrypted) : ICommand;
