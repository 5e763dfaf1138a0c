using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Services
{
    /// <summary>
    /// Result of a market data fetch operation with prices and metadata.
    /// </summary>
    public record MarketDataResult
    {
        /// <summary>
        /// Fetched prices by security ID.
        /// </summary>
        public Dictionary<SecurityId, Money> Prices { get; init; } = new();

        /// <summary>
        /// Tickers that were skipped (e.g., delisted, no data available).
        /// </summary>
        public List<string> Skipped { get; init; } = new();

        /// <summary>
        /// Tickers that failed to fetch with error messages.
        /// </summary>
        public List<string> Errors { get; init; } = new();

        /// <summary>
        /// Summary of the fetch operation.
        /// </summary>
        public string Summary => 
            $"Updated {Prices.Count} price{(Prices.Count != 1 ? "s" : "")}" +
            (Skipped.Count > 0 ? $", {Skipped.Count} skipped" : "") +
            (Errors.Count > 0 ? $", {Errors.Count} failed" : "");
    }
}
