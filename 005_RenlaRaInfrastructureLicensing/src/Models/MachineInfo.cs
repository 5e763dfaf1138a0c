namespace RenlaRa.Infrastructure.Licensing.Models;

/// <summary>
/// Identifies the machine a license is activated on.
/// </summary>
public sealed record MachineInfo
{
    /// <summary>
    /// Stable fingerprint of this machine.
    /// </summary>
    public string Fingerprint { get; init; } = string.Empty;

    /// <summary>
    /// Machine name, shown on the server's list of activated machines.
    /// </summary>
    public string MachineName { get; init; } = string.Empty;
}
