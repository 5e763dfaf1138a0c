namespace RenlaRa.Application.Statements.Services;

/// <summary>
/// Service for fetching bank statements from bank websites using Playwright.
/// Supports automated login and PDF download.
/// </summary>
public interface IStatementFetchService
{
    /// <summary>
    /// Launch the child profile for a one-time manual prime (MFA/device handling):
    /// navigates to the bank, fills the login, and waits visible until login lands
    /// — then persists the session so future headless fetches skip the passkey
    /// prompt. Mirrors FetchStatementAsync's fill+wait front half; no navigation
    /// or download afterward.
    /// </summary>
    Task<StatementFetchResult> LaunchAndLoginAsync(
        string bankUrl,
        string username,
        string password,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetch the most recent statement from a bank website.
    /// Opens a child browser window, navigates to login, extracts credentials,
    /// and looks for recent statement PDFs to download.
    /// </summary>
    /// <param name="bankUrl">URL of the bank login page</param>
    /// <param name="username">Username for login</param>
    /// <param name="password">Password for login</param>
    /// <param name="targetStatementDate">Optional target statement month (e.g., previous month)</param>
    /// <param name="progress">Optional progress reporting</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Result containing the downloaded PDF bytes or error message</returns>
    Task<StatementFetchResult> FetchStatementAsync(
        string bankUrl,
        string username,
        string password,
        DateOnly? targetStatementDate = null,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
