/*
 * Carries the re-encrypted setting values, each addressed by category and key, with the new salt,
 * cost parameters and verifier.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Settings.InstanceSettings.Commands.ChangeInstancePassphrase;

public sealed record ReEncryptedSetting(string Category, string Key, string NewValue);

public sealed record ChangeInstancePassphraseCommand(
    IReadOnlyList<ReEncryptedSetting> ReEncryptedSecrets,
    byte[] Salt,
    int MemoryKb,
    int Iterations,
    int Parallelism,
    string Verifier) : ICommand;
