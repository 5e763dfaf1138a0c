/*
 * Wraps a Security for a dropdown entry, copying its symbol and name and showing the price from
 * its most recent price-history entry.
 */
using RenlaRa.Domain.Investments.Prices;
using RenlaRa.Domain.Investments.ValueObjects;
using RenlaRa.Domain.Shared.ValueObjects;
using System.Linq;

namespace RenlaRa.Desktop.ViewModels.Investments
{
    /// <summary>
    /// View model for security option in dropdown (used by HoldingDialog).
    /// Display format: "AAPL - Apple Inc. - $195.50"
    /// </summary>
    public class SecurityOptionViewModel
    {
        public SecurityOptionViewModel(Security security)
        {
            Security = security;
            Symbol = security.Symbol.Value;
            Name = security.Name.Value;
            // FirstOrDefault gives null when PriceHistory is empty, so PriceDisplay then shows
            // "N/A".
            var latest = security.PriceHistory
                .OrderByDescending(p => p.Date.Value)
                .FirstOrDefault();
            // N2 formats with two decimals and group separators, e.g. 1234.5 becomes "$1,234.50"
            // under a comma-grouping culture.
            PriceDisplay = latest?.Price is not null
                ? $"${latest.Price.Amount:N2}"
                : "N/A";
        }

        public Security Security { get; }
        public string Symbol { get; }
        public string Name { get; }
        public string PriceDisplay { get; }
    }
}
