// A stand-in for the model classes of the CoinGecko.Net package, written from their callers: the
// source-generated JSON context in 012_CoinGeckoNetConverters names each type, and where it holds the
// metadata of a type, its properties and their types. Types it names without metadata stay empty.
namespace CoinGecko.Net.Objects.Models;

public record CoinGeckoApiUsage
{
    public string Plan { get; set; } = string.Empty;
    public long RateLimitRequestPerMinute { get; set; }
    public long MonthlyCallCredit { get; set; }
    public long CurrentTotalMonthlyCalls { get; set; }
    public long CurrentRemainingMonthlyCalls { get; set; }
}

/// <summary>
/// Empty in this stub, so JSON read into it keeps nothing. The CoinGecko.Net record carries the
/// coin's data, such as its id, symbol and name.
/// </summary>
public record CoinGeckoAsset
{
}

public record CoinGeckoAssetDetails
{
}

public record CoinGeckoAssetExchange
{
    public string Name { get; set; } = string.Empty;
    public string Identifier { get; set; } = string.Empty;
    public bool HasTradingIncentive { get; set; }
    public string Logo { get; set; } = string.Empty;
}

public record CoinGeckoAssetHistory
{
}

public record CoinGeckoAssetPlatform
{
}

public record CoinGeckoAssetResult
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? ApiSymbol { get; set; }
    public string Symbol { get; set; } = string.Empty;
    public int? MarketCapRank { get; set; }
    public string? ThumbnailImage { get; set; }
    public string? LargeImage { get; set; }
}

public record CoinGeckoCategory
{
    public string CategoryId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public record CoinGeckoCategoryResult
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public record CoinGeckoCodeAddDel
{
    public int? Additions { get; set; }
    public int? Deletions { get; set; }
}

public record CoinGeckoCommunityData
{
    public int? FacebookLikes { get; set; }
    public decimal? RedditAveragePostsPer48h { get; set; }
    public decimal? RedditAverageCommentsPer48h { get; set; }
    public int? RedditSubscribers { get; set; }
    public decimal? RedditActiveAccounts48h { get; set; }
    public int? TelegramChannelUserCount { get; set; }
}

public record CoinGeckoCompanyAsset
{
    public string Name { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public decimal? TotalHoldings { get; set; }
    public decimal? TotalEntryValueUsd { get; set; }
    public decimal? TotalCurrentValueUsd { get; set; }
    public decimal? PercentageOfTotalSupply { get; set; }
}

public record CoinGeckoCompanyHolding
{
}

public record CoinGeckoDerivative
{
}

public record CoinGeckoDerivativeTicker
{
    public string? Symbol { get; set; }
    public string? Base { get; set; }
    public string? Target { get; set; }
    public string? CoinId { get; set; }
    public string? TargetCoinId { get; set; }
    public string? TradeUrl { get; set; }
    public string? ContractType { get; set; }
    public decimal? LastPrice { get; set; }
    public decimal? H24PercentageChange { get; set; }
    public decimal? IndexPrice { get; set; }
    public decimal? IndexBasisPercentage { get; set; }
    public decimal? BidAskSpread { get; set; }
    public decimal? FundingRate { get; set; }
    public decimal? OpenInterestUsd { get; set; }
    public decimal? H24Volume { get; set; }
    public Dictionary<string, decimal?>? ConvertedVolume { get; set; }
    public Dictionary<string, decimal?>? ConvertedLast { get; set; }
    public DateTime LastTradeTime { get; set; }
    public DateTime? ExpireTime { get; set; }
}

public record CoinGeckoDeveloperData
{
    public int? Forks { get; set; }
    public int? Stars { get; set; }
    public int? Subscribers { get; set; }
    public int? TotalIssues { get; set; }
    public int? ClosedIssues { get; set; }
    public int? PullRequestsMerged { get; set; }
    public int? PullRequestContributors { get; set; }
    public CoinGeckoCodeAddDel CodeAdditionsDeletions4Weeks { get; set; } = new();
    public int? CommitCount4Weeks { get; set; }
    public int[] Last4WeeksCommitActivitySeries { get; set; } = [];
}

public record CoinGeckoExchange
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int? YearEstablished { get; set; }
    public string Country { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string Image { get; set; } = string.Empty;
    public bool? HasTradingIncentive { get; set; }
    public int? TrustScore { get; set; }
    public int? TrustScoreRank { get; set; }
    public decimal? TradeVolume24hBtc { get; set; }
    public decimal? TradeVolume24hBtcNormalized { get; set; }
}

public record CoinGeckoExchangeDerivative
{
    public string Name { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    public decimal? OpenInterestBtc { get; set; }
    public decimal? TradeVolume24hBtc { get; set; }
    public int NumberOfPerpetualPairs { get; set; }
    public int NumberOfFuturesPairs { get; set; }
    public string Image { get; set; } = string.Empty;
    public int? YearEstablished { get; set; }
    public string Country { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public CoinGeckoDerivativeTicker[] Tickers { get; set; } = [];
}

public record CoinGeckoExchangeDetails
{
}

public record CoinGeckoExchangeResult
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string MarketType { get; set; } = string.Empty;
    public string ThumbnailImage { get; set; } = string.Empty;
    public string LargeImage { get; set; } = string.Empty;
}

public record CoinGeckoGlobalData
{
}

/// <summary>
/// Empty in this stub. The CoinGecko.Net wrapper holds the global market data under a Data
/// property, as CoinGeckoGlobalDefiDataWrapper below does for the DeFi data.
/// </summary>
public record CoinGeckoGlobalDataWrapper
{
}

public record CoinGeckoGlobalDefiData
{
}

/// <summary>
/// The wrapper's shape matches the library, but the CoinGeckoGlobalDefiData it holds is empty in
/// this stub, so none of the DeFi figures survive reading.
/// </summary>
public record CoinGeckoGlobalDefiDataWrapper
{
    public CoinGeckoGlobalDefiData Data { get; set; } = new();
}

public record CoinGeckoImages
{
    public string? Thumb { get; set; }
    public string? Small { get; set; }
    public string? Small2 { get; set; }
    public string? Large { get; set; }
}

public record CoinGeckoLinks
{
    public string[] Homepage { get; set; } = [];
    public string WhitePaper { get; set; } = string.Empty;
    public string[] BlockchainSites { get; set; } = [];
    public string[] OfficialForumUrls { get; set; } = [];
    public string[] ChatUrls { get; set; } = [];
    public string[] AnnouncementUrls { get; set; } = [];
    public string TwitterScreenName { get; set; } = string.Empty;
    public string FacebookName { get; set; } = string.Empty;
    public string BitcoinTalkThreadIdentifier { get; set; } = string.Empty;
    public string TelegramChannelIdentifier { get; set; } = string.Empty;
    public string SubredditUrl { get; set; } = string.Empty;
    public string SnapshotUrl { get; set; } = string.Empty;
    public Dictionary<string, IEnumerable<string>> RepoUrls { get; set; } = new();
}

public record CoinGeckoListItem
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public record CoinGeckoMarket
{
}

public record CoinGeckoMarketChart
{
}

public record CoinGeckoMarketChartValue
{
}

public record CoinGeckoMarketData
{
}

public record CoinGeckoMarketDataBasic
{
}

public record CoinGeckoMarketDataCategory
{
}

public record CoinGeckoMarketRoi
{
    public decimal? Times { get; set; }
    public string Asset { get; set; } = string.Empty;
    public decimal? Percentage { get; set; }
}

public record CoinGeckoNft
{
}

public record CoinGeckoNftDate
{
}

public record CoinGeckoNftDetails
{
    public string Id { get; set; } = string.Empty;
    public string ContractAddress { get; set; } = string.Empty;
    public string AssetPlatformId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public int? MarketCapRank { get; set; }
    public CoinGeckoImages Images { get; set; } = new();
    public string BannerImage { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string NativeCurrency { get; set; } = string.Empty;
    public string NativeCurrencySymbol { get; set; } = string.Empty;
    public decimal? FloorPriceInUsd24hPercentageChange { get; set; }
    public decimal? NumberOfUniqueAddresses { get; set; }
    public decimal? NumberOfUniqueAddresses24hChangePercentage { get; set; }
    public decimal? VolumeInUsd24hPercentageChange { get; set; }
    public decimal? TotalSupply { get; set; }
    public CoinGeckoNftValue FloorPrice { get; set; } = new();
    public CoinGeckoNftValue MarketCap { get; set; } = new();
    public CoinGeckoNftValue Volume24h { get; set; } = new();
    public CoinGeckoNftValue FloorPrice24hPercentageChange { get; set; } = new();
    public CoinGeckoNftValue MarketCap24hPercentageChange { get; set; } = new();
    public CoinGeckoNftValue Volume24hPercentageChange { get; set; } = new();
    public decimal? OneDaySales { get; set; }
    public decimal? OneDaySales24hPercentageChange { get; set; }
    public decimal? OneDayAverageSalesPrice { get; set; }
    public decimal? OneDayAverageSalesPrice24hPercentageChange { get; set; }
    public CoinGeckoNftValue FloorPrice7dPercentageChange { get; set; } = new();
    public CoinGeckoNftValue FloorPrice14dPercentageChange { get; set; } = new();
    public CoinGeckoNftValue FloorPrice30dPercentageChange { get; set; } = new();
    public CoinGeckoNftValue FloorPrice60dPercentageChange { get; set; } = new();
    public CoinGeckoNftValue FloorPrice1yPercentageChange { get; set; } = new();
    public int UserFavoritesCount { get; set; }
    public CoinGeckoNftValue AllTimeHigh { get; set; } = new();
    public CoinGeckoNftValue AllTimeHighChangePercentage { get; set; } = new();
    public CoinGeckoNftDate AllTimeHighDate { get; set; } = new();
    public Dictionary<string, string> Links { get; set; } = new();
    public CoinGeckoNftLink[] Explorers { get; set; } = [];
}

public record CoinGeckoNftLink
{
    public string Name { get; set; } = string.Empty;
    public string Link { get; set; } = string.Empty;
}

public record CoinGeckoNftResult
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string ThumbnailImage { get; set; } = string.Empty;
}

public record CoinGeckoNftValue
{
    public decimal? NativeCurrency { get; set; }
    public decimal? Usd { get; set; }
}

/// <summary>
/// Empty in this stub, so the positional ArrayConverter here finds no properties. It skips every
/// element of an OHLC array on read and writes an empty array on write. The CoinGecko.Net record
/// carries the timestamp and the open, high, low and close prices, which fill the array's
/// positions.
/// </summary>
public record CoinGeckoOhlc
{
}

public record CoinGeckoPlatform
{
    public int? DecimalPlaces { get; set; }
    public string ContractAddress { get; set; } = string.Empty;
}

public record CoinGeckoProject
{
    public string Type { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public CoinGeckoImages Image { get; set; } = new();
}

public record CoinGeckoPublicInterestStats
{
    public int? AlexaRank { get; set; }
    public int? BingMatches { get; set; }
}

public record CoinGeckoSearchResult
{
    public CoinGeckoAssetResult[] Assets { get; set; } = [];
    public CoinGeckoExchangeResult[] Exchanges { get; set; } = [];
    public CoinGeckoCategoryResult[] Categories { get; set; } = [];
    public CoinGeckoNftResult[] Nfts { get; set; } = [];
    public string[] Icos { get; set; } = [];
}

public record CoinGeckoStatusUpdate
{
    public string Description { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string User { get; set; } = string.Empty;
    public string UserTitle { get; set; } = string.Empty;
    public bool Pin { get; set; }
    public CoinGeckoProject Project { get; set; } = new();
}

/// <summary>
/// Empty in this stub, so CoinGeckoTickers.Tickers holds only blank items. The CoinGecko.Net record
/// carries each ticker's base, target and prices.
/// </summary>
public record CoinGeckoTicker
{
}

public record CoinGeckoTickers
{
    public string Name { get; set; } = string.Empty;
    public CoinGeckoTicker[] Tickers { get; set; } = [];
}

public record CoinGeckoTrendingAsset
{
    public string Id { get; set; } = string.Empty;
    public int AssetId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public int? MarketCapRank { get; set; }
    public string ThumbnailImage { get; set; } = string.Empty;
    public string SmallImage { get; set; } = string.Empty;
    public string LargeImage { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public decimal? PriceBtc { get; set; }
    public int Score { get; set; }
}

public record CoinGeckoTrendingCategory
{
}

public record CoinGeckoTrendingCategoryData
{
}

public record CoinGeckoTrendingNft
{
}

public record CoinGeckoTrendingNftData
{
    public string FloorPrice { get; set; } = string.Empty;
    public decimal? FloorPriceInUsd24hPercentageChange { get; set; }
    public string H24Volume { get; set; } = string.Empty;
    public string H24AverageSalePrice { get; set; } = string.Empty;
    public string Sparkline { get; set; } = string.Empty;
}

public record CoinGeckoTrendingSearch
{
    public ItemWrapper<CoinGeckoTrendingAsset>[] Assets { get; set; } = [];
    public CoinGeckoTrendingNft[] Nfts { get; set; } = [];
    public CoinGeckoTrendingCategory[] Categories { get; set; } = [];
}

public record ItemWrapper<T>
{
    public T Item { get; set; } = default!;
}
