/*
 * Turns investment domain entities (securities and holdings) into flat DTOs for the application
 * layer. ID value objects become plain Guids, and money values become bare amounts plus a currency
 * code. The holding mappers reuse the security summary mapper and read the current price and
 * day-change percent through the holding's Security, so those fields depend on that security being
 * loaded. Account names are not on the holding and must be passed in by the caller.
 */
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Mappings;

/// <summary>
/// Extension methods for mapping investment domain entities to DTOs
/// </summary>
public static class InvestmentMappingExtensions
{
    /// <summary>
    /// Map Security entity to SecurityDto
    /// </summary>
    public static RenlaRa.Application.Investments.DTOs.SecurityDto ToDto(this RenlaRa.Domain.Investments.Security security, bool isInUse = false)
    {
        // When there is no last price, every price-derived amount stays null, but CurrencyCode
        // falls back to "USD" instead of null. IsInUse is not read from the entity: the caller
        // supplies it, and it defaults to false.
        return new RenlaRa.Application.Investments.DTOs.SecurityDto
        {
            Id = security.Id.Value,
            Symbol = security.Symbol,
            Name = security.Name,
            Type = security.Type,
            Exchange = security.Exchange,
            DecimalPlaces = security.DecimalPlaces,
            IsActive = security.IsActive,
            LastPrice = security.LastPrice?.Amount,
            CurrencyCode = security.LastPrice?.Currency.Code ?? "USD",
            LastPriceDate = security.LastPriceDate,
            PreviousClosePrice = security.PreviousClosePrice?.Amount,
            PriceChange = security.PriceChange?.Amount,
            PriceChangePercent = security.PriceChangePercent,
            Cusip = security.Cusip,
            Notes = security.Notes,
            IsInUse = isInUse
        };
    }

    /// <summary>
    /// Map Security entity to SecuritySummaryDto
    /// </summary>
    public static SecuritySummaryDto ToSummaryDto(this RenlaRa.Domain.Investments.Security security)
    {
        // Carries only identifying fields and no price data. The full holding mapping uses it for
        // its nested Security, which is null when the holding's security is not loaded.
        return new SecuritySummaryDto
        {
            Id = security.Id.Value,
            Symbol = security.Symbol,
            Name = security.Name,
            Type = security.Type,
            Exchange = security.Exchange
        };
    }

    /// <summary>
    /// Map Holding entity to HoldingDto
    /// </summary>
    public static HoldingDto ToDto(this RenlaRa.Domain.Investments.Holding holding, string accountName)
    {
        // Cost basis, average cost and realized gain are read without null checks, so they are
        // always filled. Current price, value and unrealized or day gains can be null.
        // CurrencyCode comes from the cost basis, unlike the security DTO, which uses the last
        // price's currency. DayGainLossPercent is the security's price change percent, not a
        // figure worked out from this holding.
        return new HoldingDto
        {
            Id = holding.Id.Value,
            AccountId = holding.AccountId.Value,
            AccountName = accountName,
            SecurityId = holding.SecurityId.Value,
            Security = holding.Security?.ToSummaryDto(),
            Shares = holding.Shares,
            CostBasis = holding.CostBasis.Amount,
            CurrencyCode = holding.CostBasis.Currency.Code,
            AverageCostPerShare = holding.AverageCostPerShare.Amount,
            CurrentPrice = holding.Security?.LastPrice?.Amount,
            CurrentValue = holding.CurrentValue?.Amount,
            UnrealizedGainLoss = holding.UnrealizedGainLoss?.Amount,
            UnrealizedGainLossPercent = holding.UnrealizedGainLossPercent,
            DayGainLoss = holding.DayGainLoss?.Amount,
            DayGainLossPercent = holding.Security?.PriceChangePercent,
            FirstPurchaseDate = holding.FirstPurchaseDate,
            LastActivityDate = holding.LastActivityDate,
            TotalRealizedGainLoss = holding.TotalRealizedGainLoss.Amount,
            IsActive = holding.IsActive,
            IsManual = holding.IsManual
        };
    }

    /// <summary>
    /// Map Holding entity to HoldingSummaryDto (lightweight version)
    /// </summary>
    public static HoldingSummaryDto ToSummaryDto(this RenlaRa.Domain.Investments.Holding holding, string accountName)
    {
        // If Security is not loaded, the text fields get placeholders ("???", "Unknown",
        // SecurityType.Other) so list views always have something to show. The market-derived
        // numbers stay null instead.
        return new HoldingSummaryDto
        {
            Id = holding.Id.Value,
            SecurityId = holding.SecurityId.Value,
            Symbol = holding.Security?.Symbol ?? "???",
            SecurityName = holding.Security?.Name ?? "Unknown",
            SecurityType = holding.Security?.Type ?? RenlaRa.Domain.Investments.SecurityType.Other,
            Shares = holding.Shares,
            CurrentPrice = holding.Security?.LastPrice?.Amount,
            CurrentValue = holding.CurrentValue?.Amount,
            CostBasis = holding.CostBasis.Amount,
            UnrealizedGainLoss = holding.UnrealizedGainLoss?.Amount,
            UnrealizedGainLossPercent = holding.UnrealizedGainLossPercent,
            DayChange = holding.DayGainLoss?.Amount,
            DayChangePercent = holding.Security?.PriceChangePercent,
            AccountName = accountName
        };
    }
}
