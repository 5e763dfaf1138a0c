using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Settings.InstanceSettings.DTOs;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Application.Settings.InstanceSettings.Queries.GetInstanceSecretMeta;

/// <summary>
/// Query to retrieve the KDF parameters + verifier ciphertext from the
/// (single-row) <see cref="InstanceSecretMeta"/> aggregate.  Returns null
/// when no meta row exists, which is the first-run signal telling the UI
/// to prompt the user to create a new passphrase.
/// </summary>
public record GetInstanceSecretMetaQuery : IQuery<InstanceSecretMetaDto?>;

/// <summary>
/// Handler for <see cref="GetInstanceSecretMetaQuery"/>.
/// </summary>
public class GetInstanceSecretMetaQueryHandler : IRequestHandler<GetInstanceSecretMetaQuery, InstanceSecretMetaDto?>
{
    private readonly IInstanceSecretMetaRepository _repository;

    public GetInstanceSecretMetaQueryHandler(IInstanceSecretMetaRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Null means no passphrase has been set up yet; the caller must not treat it as an error.
    /// </summary>
    public async Task<InstanceSecretMetaDto?> Handle(GetInstanceSecretMetaQuery query, CancellationToken cancellationToken)
    {
        var meta = await _repository.GetAsync(cancellationToken);
        // The DTO passes the salt array on as it is, and the verifier is still ciphertext;
        // checking a key against it needs DeriveKey followed by VerifyKey.
        return meta == null ? null : new InstanceSecretMetaDto(
            meta.Salt,
            meta.Argon2MemoryKb,
            meta.Argon2Iterations,
            meta.Argon2Parallelism,
            meta.Verifier);
    }
}
