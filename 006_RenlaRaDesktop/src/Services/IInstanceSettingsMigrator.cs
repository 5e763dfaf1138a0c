namespace RenlaRa.Desktop.Services;

/// <summary>
/// Builds the migration payload that moves per-PC settings into instance settings.
/// </summary>
public interface IInstanceSettingsMigrator
{
    /// <summary>
    /// Turns per-PC setting rows into one payload bound to the given passphrase.
    /// </summary>
    InstanceSettingsMigrationPayload BuildPayload(IEnumerable<PcSettingRow> pcSettings, string passphrase);
}
