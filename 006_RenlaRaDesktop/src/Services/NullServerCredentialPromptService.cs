using System.Threading.Tasks;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Null-object implementation that always returns a cancelled result.
/// Used as initial fallback and in design-time scenarios.
/// </summary>
public sealed class NullServerCredentialPromptService : IServerCredentialPromptService
{
    /// <inheritdoc />
    public Task<ServerCredentialResult?> PromptAsync(ServerCredentialRequest request)
    {
        // Returns Cancelled rather than null, so callers treat this as the user declining, with an
        // empty password and nothing saved.
        return Task.FromResult<ServerCredentialResult?>(ServerCredentialResult.Cancelled);
    }
}
