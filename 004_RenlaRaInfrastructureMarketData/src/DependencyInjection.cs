/*
 * Registers the market-data and wallet-balance services in the dependency-injection container.
 * Price providers for CoinGecko, Alpha Vantage, Binance and CryptoCompare feed a singleton
 * MarketDataService. Wallet balance providers are each added as a separate singleton
 * IWalletBalanceProvider: one per EVM chain in the list, plus Solana, Bitcoin, Ripple, Stellar,
 * Dash and Cardano. Most providers get an HttpClient with a 30-second timeout and a JSON Accept
 * header, and several read API keys through delegates that run at call time rather than at
 * registration.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Investments;
using RenlaRa.Infrastructure.MarketData.AlphaVantage;
using RenlaRa.Infrastructure.MarketData.Binance;
using RenlaRa.Infrastructure.MarketData.CoinGecko;
using RenlaRa.Infrastructure.MarketData.CryptoCompare;
using RenlaRa.Infrastructure.MarketData.Wallet;

namespace RenlaRa.Infrastructure.MarketData;

public static class DependencyInjection
{
    /// <summary>
    /// Extension method that adds every registration to the collection and returns the same
    /// instance, so callers can chain further registrations.
    /// </summary>
    public static IServiceCollection AddMarketDataServices(this IServiceCollection services)
    {
        services.AddMemoryCache();
        // Binds MarketDataOptions to the configuration section named by SectionName; the
        // CoinGecko, CryptoCompare and Bitcoin registrations below all read it through IOptions.
        services.AddOptions<MarketDataOptions>().BindConfiguration(MarketDataOptions.SectionName);

        // Built by hand instead of as a typed client: the second argument is a delegate that
        // always returns null, and the base URL is read from options when the singleton is first
        // resolved.
        services.AddSingleton<CoinGeckoProvider>(sp =>
            new CoinGeckoProvider(
                sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CoinGeckoProvider>>(),
                () => null,
                sp.GetRequiredService<IOptions<MarketDataOptions>>().Value.CoinGeckoBaseUrl));

        // AddHttpClient<T> registers T as a transient typed client, so each resolution gets an
        // HttpClient carrying this timeout and header.
        services.AddHttpClient<AlphaVantageProvider>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });

        services.AddHttpClient<BinanceProvider>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });

        // This overload receives the service provider, which lets the base address come from the
        // bound options when each client is configured.
        services.AddHttpClient<CryptoCompareProvider>((sp, client) =>
        {
            client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<MarketDataOptions>>().Value.CryptoCompareBaseUrl);
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });

        // Being a singleton, MarketDataService resolves its provider constructor arguments once,
        // when it is first built, and keeps them for the application's lifetime.
        services.AddSingleton<IMarketDataService, MarketDataService>();

        // Wallet balance providers — one per supported chain. EVM chains share the same
        // Moralis-backed provider (one class, different chain labels). Solana and Bitcoin
        // have their own implementations. The Moralis providers resolve the API key lazily
        // from IMarketDataSettingsProvider at call time.
        services.AddHttpClient("Moralis", client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });

        // Each of these 19 chains becomes its own IWalletBalanceProvider registration in the loop
        // below.
        var evmChains = new[]
        {
            BlockchainNetwork.Ethereum,
            BlockchainNetwork.BnbSmartChain,
            BlockchainNetwork.Polygon,
            BlockchainNetwork.Avalanche,
            BlockchainNetwork.Arbitrum,
            BlockchainNetwork.Optimism,
            BlockchainNetwork.Base,
            BlockchainNetwork.Fantom,
            BlockchainNetwork.Linea,
            BlockchainNetwork.Kava,
            BlockchainNetwork.Scroll,
            BlockchainNetwork.Aurora,
            BlockchainNetwork.Celo,
            BlockchainNetwork.Gnosis,
            BlockchainNetwork.Mantle,
            BlockchainNetwork.Moonbeam,
            BlockchainNetwork.Rootstock,
            BlockchainNetwork.ZkSync,
            BlockchainNetwork.Cronos,
        };

        foreach (var chain in evmChains)
        {
            // Declared inside the loop so each factory lambda captures the config for its own
            // chain rather than a shared variable; 18 decimals means a raw balance of
            // 1500000000000000000 equals 1.5 coins.
            var chainConfig = new MoralisChainConfig(chain, NativeDecimals: 18); // native chains use 18 decimals (wei)
            // Registering the same service type many times means
            // GetRequiredService<IWalletBalanceProvider> returns only the last registration, while
            // IEnumerable<IWalletBalanceProvider> yields all 25 in registration order.
            services.AddSingleton<IWalletBalanceProvider>(sp =>
            {
                // The client is created once per singleton and held by that provider for its whole
                // lifetime.
                var http = sp.GetRequiredService<IHttpClientFactory>().CreateClient("Moralis");
                var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<MoralisEvmWalletProvider>>();
                var settingsProvider = sp.GetRequiredService<RenlaRa.Application.Investments.Services.IMarketDataSettingsProvider>();
                return new MoralisEvmWalletProvider(http, chainConfig, logger, () => settingsProvider.GetMoralisApiKey());
            });
        }

        services.AddSingleton<IWalletBalanceProvider>(sp =>
        {
            var http = sp.GetRequiredService<IHttpClientFactory>().CreateClient("Moralis");
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<MoralisSolanaWalletProvider>>();
            var settingsProvider = sp.GetRequiredService<RenlaRa.Application.Investments.Services.IMarketDataSettingsProvider>();
            return new MoralisSolanaWalletProvider(http, logger, () => settingsProvider.GetMoralisApiKey());
        });

        // A typed client is named after the type's short name, so
        // CreateClient(nameof(BitcoinWalletProvider)) below picks up this timeout and header.
        services.AddHttpClient<BitcoinWalletProvider>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });
        services.AddSingleton<IWalletBalanceProvider>(sp =>
        {
            var clientFactory = sp.GetRequiredService<IHttpClientFactory>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<BitcoinWalletProvider>>();
            // The provider receives the IOptions wrapper itself rather than its Value.
            return new BitcoinWalletProvider(clientFactory.CreateClient(nameof(BitcoinWalletProvider)), logger,
                sp.GetRequiredService<IOptions<MarketDataOptions>>());
        });

        // XRP ledger (Ripple)
        services.AddHttpClient<RippleWalletProvider>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });
        services.AddSingleton<IWalletBalanceProvider>(sp =>
        {
            var clientFactory = sp.GetRequiredService<IHttpClientFactory>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<RippleWalletProvider>>();
            return new RippleWalletProvider(clientFactory.CreateClient(nameof(RippleWalletProvider)), logger);
        });

        // Stellar
        services.AddHttpClient<StellarWalletProvider>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });
        services.AddSingleton<IWalletBalanceProvider>(sp =>
        {
            var clientFactory = sp.GetRequiredService<IHttpClientFactory>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<StellarWalletProvider>>();
            return new StellarWalletProvider(clientFactory.CreateClient(nameof(StellarWalletProvider)), logger);
        });

        // Dash
        services.AddHttpClient<DashWalletProvider>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });
        services.AddSingleton<IWalletBalanceProvider>(sp =>
        {
            var clientFactory = sp.GetRequiredService<IHttpClientFactory>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<DashWalletProvider>>();
            // The memory cache comes from the AddMemoryCache call at the top, and the Blockchair
            // key is fetched through the delegate on each use.
            var memoryCache = sp.GetRequiredService<Microsoft.Extensions.Caching.Memory.IMemoryCache>();
            var settingsProvider = sp.GetRequiredService<RenlaRa.Application.Investments.Services.IMarketDataSettingsProvider>();
            return new DashWalletProvider(clientFactory.CreateClient(nameof(DashWalletProvider)), memoryCache, () => settingsProvider.GetBlockchairApiKey(), logger);
        });

        // Cardano
        services.AddHttpClient("CardanoWalletProvider", client =>
        {
            // The trailing slash matters: relative request paths are appended after the last
            // segment instead of replacing it. This client, unlike the others, sets no Accept
            // header.
            client.BaseAddress = new Uri("https://api.koios.rest/api/v1/");
            client.Timeout = TimeSpan.FromSeconds(30);
        });
        services.AddSingleton<IWalletBalanceProvider>(sp =>
        {
            var http = sp.GetRequiredService<IHttpClientFactory>().CreateClient("CardanoWalletProvider");
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CardanoWalletProvider>>();
            return new CardanoWalletProvider(http, logger);
        });

        // Registered as a singleton alongside the providers; the container resolves its
        // constructor dependencies on first use, so registration order does not affect this line.
        services.AddSingleton<IWalletBalanceProviderFactory, WalletBalanceProviderFactory>();

        return services;
    }
}
