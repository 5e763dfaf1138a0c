namespace RenlaRa.Domain.Settings;

using RenlaRa.Domain.Common;

using RenlaRa.Domain.Common.Events;

/// <summary>
/// Strongly-typed ID for InstanceSecretMeta.
/// </summary>
public record InstanceSecretMetaId : GuidStronglyTypedId
{
    public InstanceSecretMetaId(Guid value) : base(value) { }
    public static InstanceSecretMetaId New() => new(Guid.NewGuid());
    public static InstanceSecretMetaId Empty => new(Guid.Empty);
    public static InstanceSecretMetaId From(Guid value) => new(value);
}

/// <summary>
/// Stores cryptographic metadata used to derive the application encryption key.
/// </summary>
public class InstanceSecretMeta : AggregateRoot<InstanceSecretMetaId>
{
    /// <summary>
    /// Salt used for Argon2 derivation.
    /// </summary>
    public byte[] Salt { get; private set; } = Array.Empty<byte>();

    /// <summary>
    /// Argon2 memory usage in KB.
    /// </summary>
    public int Argon2MemoryKb { get; private set; }

    /// <summary>
    /// Argon2 iteration count.
    /// </summary>
    public int Argon2Iterations { get; private set; }

    /// <summary>
    /// Argon2 parallelism/threads.
    /// </summary>
    public int Argon2Parallelism { get; private set; }

    /// <summary>
    /// Encrypted verifier blob to confirm DPAPI unlock (e.g., base64 of AES GCM ciphertext + nonce).
    /// </summary>
    public string Verifier { get; private set; } = string.Empty;

    private InstanceSecretMeta() { } // EF

    public static InstanceSecretMeta Create(
        byte[] salt,
        int argon2MemoryKb,
        int argon2Iterations,
        int argon2Parallelism,
        string verifier)
    {
        // Only the verifier is checked; the salt and the Argon2 cost values are stored as given,
        // including empty or zero.
        Guard.NotNullOrEmpty(verifier);

        return new InstanceSecretMeta
        {
            Id = InstanceSecretMetaId.New(),
            Salt = salt,
            Argon2MemoryKb = argon2MemoryKb,
            Argon2Iterations = argon2Iterations,
            Argon2Parallelism = argon2Parallelism,
            Verifier = verifier
        };
    }

    public void Rotate(
        byte[] salt,
        int argon2MemoryKb,
        int argon2Iterations,
        int argon2Parallelism,
        string verifier)
    {
        // Replaces all derivation inputs together; a key derived from the old salt and costs will
        // not match the new verifier.
        Salt = salt;
        Argon2MemoryKb = argon2MemoryKb;
        Argon2Iterations = argon2Iterations;
        Argon2Parallelism = argon2Parallelism;
        Verifier = verifier;
        // Unlike Create, Rotate checks none of its inputs, so an empty verifier can be stored
        // here.
        IncrementVersion();
    }
}
