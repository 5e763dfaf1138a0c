namespace RenlaRa.Application.Settings.InstanceSettings.DTOs;

/// <summary>
/// Argon2id key-derivation parameters persisted alongside the instance-secret
/// verifier.  The KDF inputs must round-trip through every unlock attempt so the
/// caller can re-derive the AES key; the verifier itself is an opaque ciphertext
/// produced with the derived key.
/// </summary>
public sealed record InstanceSecretMetaDto(
    byte[] Salt,
    int MemoryKb,
    int Iterations,
    int Parallelism,
    string Verifier);
