using System.Threading.Tasks;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for prompting the user for SQL Server login credentials.
/// </summary>
public interface IServerCredentialPromptService
{
    /// <summary>
    /// Prompts the user to enter SQL Server login credentials.
    /// </summary>
    /// <param name="request">The credential request with pre-filled values.</param>
    /// <returns>
    /// A result containing the user's choices, or null if the dialog could not be shown
    /// (e.g., no main window available).
    /// </returns>
    Task<ServerCredentialResult?> PromptAsync(ServerCredentialRequest request);
}

/// <summary>
/// Result from the credential prompt dialog.
/// </summary>
/// <param name="Confirmed">True if the user clicked Connect; false if cancelled.</param>
/// <param name="Password">The password entered, or empty if cancelled.</param>
/// <param name="SavePassword">Whether the user checked "Remember this password".</param>
public sealed record ServerCredentialResult(
    bool Confirmed,
    string Password,
    bool SavePassword)
{
    /// <summary>
    /// Gets a result representing a cancelled dialog (no password entered).
    /// </summary>
    public static ServerCredentialResult Cancelled => new(
        Confirmed: false,
        Password: string.Empty,
        SavePassword: false);
}
