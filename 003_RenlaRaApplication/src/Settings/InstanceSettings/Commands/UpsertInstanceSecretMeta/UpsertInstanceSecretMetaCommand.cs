/*
 * Request carrying the salt, cost parameters and verifier to store as the instance's secret
 * metadata.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Settings.InstanceSettings.Commands.UpsertInstanceSecretMeta;

public record UpsertInstanceSecretMetaCommand(
    byte[] Salt,
    int MemoryKb,
    int Iterations,
    int Parallelism,
    string Verifier) : ICommand;
