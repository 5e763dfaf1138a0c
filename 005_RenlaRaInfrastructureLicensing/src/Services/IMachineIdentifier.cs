using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Provides machine identification for license activation.
/// </summary>
public interface IMachineIdentifier
{
    /// <summary>
    /// Gets information about the current machine.
    /// </summary>
    MachineInfo GetMachineInfo();

    /// <summary>
    /// Gets a unique fingerprint for the current machine.
    /// </summary>
    string GetFingerprint();
}
