namespace RenlaRa.Application.Statements.Services;

/// <summary>
/// Uses Gemini AI to analyze bank page content when regex patterns fail
/// </summary>
public interface IGeminiPageAnalyzer
{
    /// <summary>
    /// Analyzes HTML to find login form selectors
    /// </summary>
    Task<LoginFormSelectors?> FindLoginSelectorsAsync(string pageHtml, CancellationToken ct = default);

    /// <summary>
    /// Analyzes HTML to find statement navigation links (eStatements, etc.)
    /// </summary>
    Task<List<StatementNavLink>> FindStatementNavigationAsync(string pageHtml, CancellationToken ct = default);

    /// <summary>
    /// Analyzes HTML to find statement download links (PDFs, CSVs)
    /// </summary>
    Task<List<StatementDownloadLink>> FindDownloadLinksAsync(string pageHtml, CancellationToken ct = default);

    /// <summary>
    /// Whether Gemini API is available
    /// </summary>
    bool IsAvailable { get; }
}
