using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Interfaces;

/// <summary>
/// Parser for marketplace settlement files (CSV/Excel).
/// </summary>
public interface IMarketplaceSettlementParser
{
    /// <summary>
    /// The platform this parser handles.
    /// </summary>
    MarketplacePlatform Platform { get; }

    /// <summary>
    /// File extension(s) this parser supports (e.g., ".csv", ".xlsx").
    /// </summary>
    string[] SupportedExtensions { get; }

    /// <summary>
    /// Name of the parser for logging.
    /// </summary>
    string ParserName { get; }

    /// <summary>
    /// Parses a settlement file into structured data.
    /// </summary>
    /// <param name="stream">Stream containing the file data.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Parsed settlement data.</returns>
    Task<ParsedSettlement> ParseAsync(Stream stream, CancellationToken ct = default);

    /// <summary>
    /// Determines if this parser can handle the provided stream.
    /// </summary>
    /// <param name="stream">Stream to check.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if this parser can handle the stream.</returns>
    Task<bool> CanParseAsync(Stream stream, CancellationToken ct = default);
}
