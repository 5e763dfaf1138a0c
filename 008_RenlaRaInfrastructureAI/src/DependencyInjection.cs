using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Interfaces;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.StatementExtractor.Services;
using RenlaRa.Application.StatementProcessing;
using RenlaRa.Infrastructure.AI.Azure;
using RenlaRa.Infrastructure.AI.Chat;
using RenlaRa.Infrastructure.AI.Claude;
using RenlaRa.Infrastructure.AI.Embeddings;
using RenlaRa.Infrastructure.AI.Gemini;
using RenlaRa.Infrastructure.AI.Hardware;
using RenlaRa.Infrastructure.AI.Help;
using RenlaRa.Infrastructure.AI.LocalLlama;
using RenlaRa.Infrastructure.AI.Logging;
using RenlaRa.Infrastructure.AI.NSI;
using RenlaRa.Infrastructure.AI.OpenAI;
using RenlaRa.Infrastructure.AI.PdfExtraction;
using RenlaRa.Infrastructure.AI.Reconciliation;
using RenlaRa.Infrastructure.AI.PropertyValuation;
using Microsoft.Extensions.Logging;
using RenlaRa.Infrastructure.AI.StatementExtraction;
using RenlaRa.Infrastructure.AI.StatementParsing;
using RenlaRa.Infrastructure.AI.StatementParsing.Strategies;
using RenlaRa.Application.AI.Services;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Import.Templates.Interfaces;
using RenlaRa.Application.RealEstate.Services;
using RenlaRa.Application.Subscriptions.AI;
using RenlaRa.Infrastructure.AI.Services;
using RenlaRa.Infrastructure.AI.Subscriptions;
using RenlaRa.Infrastructure.AI.WebResearch;
using RenlaRa.Infrastructure.AI.WebSearch;
using RenlaRa.Infrastructure.AI.XGBoost;

namespace RenlaRa.Infrastructure.AI;

/// <summary>
/// Extension methods for registering AI services with the dependency injection container.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Adds AI document extraction services to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddInfrastructureAI(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Configure native library paths for Linux (needed for self-contained single-file publish)
        // On Windows, LLamaSharp handles this automatically
        ConfigureNativeLibrarySearchPaths();

        // Hardware Detection Service (singleton - GPU info doesn't change during runtime)
        services.AddSingleton<IHardwareDetectionService, HardwareDetectionService>();

        // AI Categorization Audit Logger (singleton - no scoped dependencies)
        services.AddSingleton<ICategoryAuditLogger, CategoryAuditLogger>();

        // NSI Merchant Lookup (fast-path provider, runs before XGBoost)
        services.AddNSIMerchantLookup(configuration);

        // XGBoost Categorization Provider (primary, fast, local)
        services.AddXGBoost(configuration);

        // Local Llama Categorization Provider (Tier 0, local inference)
        services.AddLocalLlama(configuration);

        // Gemini AI Providers (available as fallback after local)
        services.AddGemini(configuration);
        // Categorization providers resolved as IEnumerable<IAICategorizationProvider> come back in
        // registration order. That order is NSI, XGBoost, LocalLlama, Gemini, OpenAI, then Claude,
        // so reordering the Add calls above changes which provider is tried first.
        services.AddOpenAI(configuration);
        services.AddClaude(configuration);

        // DuckDuckGo Web Research Service (for Banking contractor research - no API key required)
        services.Configure<WebResearchSettings>(configuration.GetSection(WebResearchSettings.SectionName));
        services.AddDuckDuckGo();

        // AI Usage Tracker (singleton - thread-safe token tracking)
        services.AddSingleton<IAIUsageTracker, AIUsageTracker>();

        // Chat AI Service (singleton - thread-safe, dispatches to cloud/local providers)
        services.AddSingleton<IChatAIService, ChatAIService>();

        // Embedding Service (singleton - ONNX all-MiniLM-L6-v2, thread-safe, loads model once)
        services.AddSingleton<IEmbeddingService>(sp =>
        {
            // Models are looked up under Assets/Models next to the application base directory, not
            // the current working directory.
            var modelsDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Models");
            var logger = sp.GetRequiredService<ILogger<OnnxEmbeddingService>>();
            return new OnnxEmbeddingService(modelsDir, logger);
        });

        // Help Knowledge Service (singleton - searches pre-computed guide embeddings)
        services.AddSingleton<IHelpKnowledgeService>(sp =>
        {
            // The factory runs on first resolution, not at registration. Loading the guide file
            // therefore happens the first time IHelpKnowledgeService is requested, and it reuses
            // the embedding singleton.
            var embeddingService = sp.GetRequiredService<IEmbeddingService>();
            var logger = sp.GetRequiredService<ILogger<HelpKnowledgeService>>();
            var service = new HelpKnowledgeService(embeddingService, logger);

            // Load pre-computed guide embeddings from binary file
            var embeddingsFile = System.IO.Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "Assets", "Models", "guide-embeddings.bin");

            // When the file is absent, the service is still returned without loaded embeddings.
            // Consumers receive a working instance instead of a resolution failure.
            if (System.IO.File.Exists(embeddingsFile))
            {
                // The file is read once per application lifetime because this is a singleton
                // factory.
                service.LoadFromFile(embeddingsFile);
            }
            else
            {
                logger.LogWarning(
                    "Guide embeddings file not found at {Path}. Help knowledge system will be unavailable. Run the EmbeddingGenerator tool to create it.",
                    embeddingsFile);
            }

            return service;
        });

        // AI Statement Parsing Service
        services.AddScoped<IStatementAIParser, StatementAIParserService>();

        // Statement Extraction Strategies
        services.AddScoped<IStatementExtractionStrategy, FingerprintParserStrategy>();
        // Extraction strategies are also enumerated in registration order, with Fingerprint first
        // and GeminiVision last. Insert new strategies at the position where they should be tried.
        services.AddScoped<IStatementExtractionStrategy, CustomParserDetectionStrategy>();
        services.AddScoped<IStatementExtractionStrategy, PythonExtractionStrategy>();
        services.AddScoped<IStatementExtractionStrategy, DualExtractionStrategy>();
        services.AddScoped<IStatementExtractionStrategy, GeminiVisionStrategy>();

        // PDF Extraction Service (Python microservice client + template execution)
        AddPdfExtraction(services, configuration);

        // Statement Processing Orchestrator
        services.AddStatementProcessingServices();

        // Parser Generation Service (multi-tier migration parser generation)
        services.AddScoped<IParserGenerationService, ParserGenerationService>();

        // Azure Parser Blob Service
        services.Configure<Azure.AzureBlobSettings>(configuration.GetSection("AzureParserBlob"));
        // Blob settings bind from the AzureParserBlob section, which is configured just above.
        services.AddScoped<IParserBlobService, AzureParserBlobService>();

        // Subscription AI Enrichment Providers (Gemini primary, LocalLlama fallback)
        services.AddSubscriptionAI();

        // Real Estate Property Valuation Service
        services.AddScoped<IPropertyValuationService, PropertyValuationService>();

        return services;
    }

    /// <summary>
    /// Adds XGBoost categorization service to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddXGBoost(this IServiceCollection services, IConfiguration configuration)
    {
        // Configure options
        services.Configure<XGBoost.XGBoostSettings>(configuration.GetSection("XGBoost"));

        // Register HttpClient and service
        services.AddHttpClient<XGBoostProvider>();

        // Register provider (transient because it's used in a composite chain)
        services.AddSingleton<XGBoostProvider>();
        // XGBoostProvider is a singleton, and both this transient IAICategorizationProvider entry
        // and IXGBoostLearningService below forward to it. Outcome feedback therefore updates the
        // same instance that categorizes, even though the chain asks for a new transient each
        // time.
        services.AddTransient<IAICategorizationProvider>(sp => sp.GetRequiredService<XGBoostProvider>());

        // Register learning service for outcome feedback
        services.AddSingleton<IXGBoostLearningService>(sp => sp.GetRequiredService<XGBoostProvider>());

        return services;
    }

    /// <summary>
    /// Adds PDF extraction service to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddPdfExtraction(this IServiceCollection services, IConfiguration configuration)
    {
        // Configure options
        services.Configure<PdfExtractionSettings>(configuration.GetSection("PdfExtraction"));

        // Register HttpClient and service
        services.AddHttpClient<IPdfExtractionClient, PdfExtractionClient>();

        // Register template execution service (local microservice, no user auth required)
        services.AddHttpClient<ITemplateExecutionService, TemplateExecutionService>();

        return services;
    }

    /// <summary>
    /// Adds Claude AI service to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddClaude(this IServiceCollection services, IConfiguration configuration)
    {
        // Configure options
        services.Configure<ClaudeSettings>(configuration.GetSection("Claude"));

        // Register HttpClient and service
        services.AddHttpClient<IClaudeService, ClaudeService>();

        // Register provider (transient for composite chain)
        services.AddTransient<IAICategorizationProvider, ClaudeProvider>();

        return services;
    }

    /// <summary>
    /// Adds DuckDuckGo web research service to the service collection.
    /// No API key required.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddDuckDuckGo(this IServiceCollection services)
    {
        // Register HttpClient and DuckDuckGo service
        services.AddHttpClient<IDuckDuckGoService, DuckDuckGoService>();

        // Register HttpClient and Google Search service
        services.AddHttpClient<IGoogleSearchService, GoogleSearchService>();

        // Register adapter that implements Banking.Services.IWebResearchService
        services.AddScoped<RenlaRa.Application.Banking.Services.IWebResearchService, WebResearchServiceAdapter>();

        // Payee Enrichment Service (enriches doubtful merchants from file imports)
        services.AddHttpClient<IPayeeEnrichmentService, DuckDuckGoPayeeEnrichmentService>();

        return services;
    }

    /// <summary>
    /// Adds Google Gemini AI service to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddGemini(this IServiceCollection services, IConfiguration configuration)
    {
        // Configure options
        services.Configure<GeminiSettings>(configuration.GetSection("Gemini"));

        // Register offline cache (singleton - shared across all requests)
        services.AddSingleton<IGeminiOfflineCache, GeminiOfflineCache>();

        // Register HttpClient and service
        services.AddHttpClient<IGeminiService, GeminiService>();

        // Register provider (transient for composite chain)
        services.AddTransient<IAICategorizationProvider, GeminiProvider>();

        return services;
    }

    /// <summary>
    /// Adds OpenAI (ChatGPT) service to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddOpenAI(this IServiceCollection services, IConfiguration configuration)
    {
        // Configure options
        services.Configure<OpenAISettings>(configuration.GetSection("OpenAI"));

        // Register HttpClient and service
        services.AddHttpClient<IOpenAIService, OpenAIService>();

        // Register provider (transient for composite chain)
        services.AddTransient<IAICategorizationProvider, OpenAIProvider>();

        return services;
    }

    /// <summary>
    /// Adds local Llama AI service to the service collection.
    /// Uses LLamaSharp for local model inference (no API key required).
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddLocalLlama(this IServiceCollection services, IConfiguration configuration)
    {
        // Configure options
        services.Configure<LocalLlamaSettings>(configuration.GetSection("LocalLlama"));

        // Register model selector (singleton)
        services.AddSingleton<IModelSelector, ModelSelector>();

        // Register service (singleton - model should be shared across requests)
        services.AddSingleton<LocalLlamaService>();
        // This forwards the interface to the concrete singleton, so ILocalLlamaService and
        // LocalLlamaService share one loaded model. InitializeLocalLlamaAsync resolves the
        // concrete type, so the instance it initializes is the one consumers use.
        services.AddSingleton<ILocalLlamaService>(sp => sp.GetRequiredService<LocalLlamaService>());

        // Register provider (transient for composite chain)
        services.AddTransient<IAICategorizationProvider, LocalLlamaProvider>();

        // Register friendly name extractor (uses local LLM for casual name extraction)
        services.AddSingleton<IFriendlyNameExtractor, FriendlyNameExtractor>();

        // Register reconciliation AI service (preclassify + match proposals, always local)
        services.AddScoped<IReconciliationAIService, ReconciliationAIService>();

        return services;
    }

    /// <summary>
    /// Adds local Llama AI service with custom settings.
    /// Uses LLamaSharp for local model inference (no API key required).
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configureSettings">Action to configure settings.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddLocalLlama(this IServiceCollection services, Action<LocalLlamaSettings> configureSettings)
    {
        // Configure options
        services.Configure(configureSettings);

        // Register model selector (singleton)
        services.AddSingleton<IModelSelector, ModelSelector>();

        // Register service (singleton - model should be shared across requests)
        services.AddSingleton<LocalLlamaService>();
        // This forwards for the same reason as in the configuration-based overload. Without it,
        // the interface would get a second, uninitialized model instance.
        services.AddSingleton<ILocalLlamaService>(sp => sp.GetRequiredService<LocalLlamaService>());

        // Register provider (transient for composite chain)
        services.AddTransient<IAICategorizationProvider, LocalLlamaProvider>();

        return services;
    }

    /// <summary>
    /// Initializes the local Llama model at application startup.
    /// Call this from Startup.Configure after building the service provider.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>True if initialization succeeded, false otherwise.</returns>
    public static async Task<bool> InitializeLocalLlamaAsync(
        this IServiceProvider serviceProvider,
        CancellationToken cancellationToken = default)
    {
        // GetService returns null when AddLocalLlama was never called. In that case this reports
        // false instead of throwing.
        var localLlamaService = serviceProvider.GetService<LocalLlamaService>();
        if (localLlamaService == null)
        {
            return false;
        }

        // The result reflects the service's own initialization outcome. Cancellation behaviour
        // depends on InitializeAsync.
        return await localLlamaService.InitializeAsync(cancellationToken);
    }

    /// <summary>
    /// Adds NSI merchant lookup service to the service collection.
    /// Enables offline merchant resolution.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddNSIMerchantLookup(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Configure NSI options
        services.Configure<NSISettings>(configuration.GetSection("NSI"));

        // Register HttpClient for NSI downloads
        services.AddHttpClient<NSIDataService>(client =>
        {
            // NSI downloads send a fixed User-Agent and give up after 30 seconds per request.
            client.DefaultRequestHeaders.UserAgent.ParseAdd("RenlaRa/1.0");
            client.Timeout = TimeSpan.FromSeconds(30);
        });

        // Register NSI data service (singleton - loads data once, shared across requests)
        services.AddSingleton<NSIDataService>();
        // Both the interface and the concrete type resolve to the single NSIDataService. The typed
        // HttpClient registration above configures the client that this singleton receives.
        services.AddSingleton<INSIDataService>(sp => sp.GetRequiredService<NSIDataService>());

        // Register NSI lookup service (singleton)
        services.AddSingleton<INSIMerchantLookupService, NSIMerchantLookupService>();

        // Register category reliability service (singleton - assesses category reliability for XGBoost training)
        services.AddSingleton<ICategoryReliabilityService, CategoryReliabilityService>();

        // Register NSI as an AI provider (RUNS FIRST in the categorization chain)
        services.AddTransient<IAICategorizationProvider, NSIMerchantLookupProvider>();

        return services;
    }

    /// <summary>
    /// Initializes NSI merchant data and lookup service at application startup.
    /// Loads the merchant data and builds the lookup index.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>True if initialization succeeded, false otherwise.</returns>
    public static async Task<bool> InitializeNSIDataAsync(
        this IServiceProvider serviceProvider,
        CancellationToken cancellationToken = default)
    {
        // This is null when AddNSIMerchantLookup was not registered, which makes initialization
        // report false.
        var nsiDataService = serviceProvider.GetService<INSIDataService>();
        if (nsiDataService == null)
            return false;

        try
        {
            // The data must be loaded before the lookup indexes are built, because the rebuild
            // reads from the loaded data.
            await nsiDataService.InitializeAsync(cancellationToken);

            // After loading data, build the lookup indexes
            var nsiLookupService = serviceProvider.GetService<INSIMerchantLookupService>();
            if (nsiLookupService != null)
            {
                await nsiLookupService.RebuildIndexAsync(cancellationToken);
            }

            // Success is judged by IsLoaded rather than by the absence of exceptions. An
            // initialization that finished without loading data still yields false.
            return nsiDataService.IsLoaded;
        }
        catch
        {
            // Every exception, including cancellation, is converted to false. Callers cannot tell
            // a failure apart from a cancellation.
            return false;
        }
    }

    /// <summary>
    /// Configures native library search paths for Linux deployment.
    /// On Linux, LLamaSharp needs to find native libraries (.so files).
    /// </summary>
    private static void ConfigureNativeLibrarySearchPaths()
    {
        // Diagnostic log file — persists across restarts for troubleshooting
        var diagLog = System.IO.Path.Combine(Path.GetTempPath(), "renlara-nativelib.log");
        void Log(string msg)
        {
            // Logging failures are ignored so diagnostics can never break startup. Entries are
            // appended with local time, and the file keeps growing across runs.
            try { System.IO.File.AppendAllText(diagLog, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}{Environment.NewLine}"); }
            catch { }
        }

        // This must run before any LLamaSharp type triggers native static initialization. Once the
        // library is loaded, NativeLibraryConfig can no longer be changed.
        try
        {
            var baseDir = AppContext.BaseDirectory;
            var appDataDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RenlaRa");

            Log($"baseDir={baseDir}");
            Log($"appDataDir={appDataDir}");
            Log($"Platform: IsWindows={OperatingSystem.IsWindows()}, IsMacOS={OperatingSystem.IsMacOS()}, Arch={System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture}");

            // Configure native log callback so LLama/ggml messages appear in our diagnostic log
            void LogNative(LLama.Native.LLamaLogLevel level, string message)
            {
                Log($"[LLamaSharp-{level}] {message.TrimEnd()}");
            }

            // Pre-configure native library search paths before any LLamaSharp
            // code triggers static initialization.
            if (!OperatingSystem.IsWindows())
            {
                // Only macOS and Linux reach this point. Every other non-Windows platform is
                // treated as Linux and looks for the .so name.
                var nativeLibName = OperatingSystem.IsMacOS() ? "libllama.dylib" : "libllama.so";

                // Find where the native library actually exists
                var nativeLibDir = FindNativeLibraryDirectory(baseDir, appDataDir, nativeLibName, Log);

                if (nativeLibDir != null)
                {
                    // Use WithLibrary(path) so the located library is loaded directly.
                    var libPath = System.IO.Path.Combine(nativeLibDir, nativeLibName);

                    // Pre-load native dependencies (ggml-base, ggml) by full path.
                    PreLoadNativeDependencies(nativeLibDir, Log);

                    // When the library is configured by explicit path, the method returns here.
                    // The search-directory fallback below is therefore applied only when no file
                    // was found, or on Windows.
                    LLama.Native.NativeLibraryConfig.All
                        .WithLibrary(libPath, nativeLibDir)
                        .WithLogCallback(LogNative);
                    Log($"Configured WithLibrary: {libPath} (searchDir: {nativeLibDir})");
                    return;
                }
                else
                {
                    // Log what we can find on disk for debugging
                    try
                    {
                        // These listings exist only for diagnosis. They are capped at 20 library
                        // files and 10 runtimes entries to keep the log short.
                        var dylibs = System.IO.Directory.GetFiles(baseDir, "*.dylib", System.IO.SearchOption.TopDirectoryOnly);
                        var soFiles = System.IO.Directory.GetFiles(baseDir, "*.so", System.IO.SearchOption.TopDirectoryOnly);
                        Log($"Native libs in baseDir: dylibs={dylibs.Length}, so={soFiles.Length}");
                        foreach (var f in dylibs.Concat(soFiles).Take(20))
                            Log($"  {System.IO.Path.GetFileName(f)}");

                        var runtimesDir = System.IO.Path.Combine(baseDir, "runtimes");
                        if (System.IO.Directory.Exists(runtimesDir))
                        {
                            var llamaFiles = System.IO.Directory.GetFiles(runtimesDir, "*llama*", System.IO.SearchOption.AllDirectories);
                            Log($"llama files in runtimes/: {llamaFiles.Length}");
                            foreach (var f in llamaFiles.Take(10))
                                Log($"  {f.Replace(baseDir, "")}");
                        }
                        else
                        {
                            Log($"runtimes/ directory does not exist");
                        }
                    }
                    catch (Exception dirEx) { Log($"Error listing directory: {dirEx.Message}"); }

                    // Fallback: try search directories
                    Log($"WARNING: Native library not found at any expected location, falling back to search directories");
                }
            }

            // Set search directories when no library path was configured
            var paths = new List<string> { baseDir };
            // AppData is added only if it already exists. baseDir is always the first search
            // directory.
            if (System.IO.Directory.Exists(appDataDir))
                paths.Add(appDataDir);

            LLama.Native.NativeLibraryConfig.All
                .WithSearchDirectories(paths.ToArray())
                .WithLogCallback(LogNative);
            Log($"Added WithSearchDirectories: {string.Join(", ", paths)}");
        }
        catch (InvalidOperationException ex)
        {
            // This is reached when the native configuration can no longer be changed, for example
            // because the library was already loaded earlier in the process. Startup continues,
            // and only the log records it.
            Log($"Library already loaded: {ex.Message}");
        }
        catch (Exception ex)
        {
            // Any other failure is also swallowed, so a bad native setup never prevents the
            // services from being registered.
            Log($"Error configuring search paths: {ex.Message}");
        }
    }

    /// <summary>
    /// Finds the directory containing the native library
    /// by searching known locations explicitly.
    /// </summary>
    private static string? FindNativeLibraryDirectory(string baseDir, string appDataDir, string libraryName, Action<string> log)
    {
        // Location 1: Same directory as executable
        var directPath = Path.Combine(baseDir, libraryName);
        // Each check is logged before it is tested, so the diagnostic file shows every path that
        // was tried, in order.
        log($"Checking: {directPath} -> Exists={File.Exists(directPath)}");
        // The locations are tried in fixed order, and the first hit returns. A copy next to the
        // executable therefore overrides one in AppData or runtimes/.
        if (File.Exists(directPath))
            return baseDir;

        // Location 2: AppData/RenlaRa (user extracted library here)
        var appDataPath = Path.Combine(appDataDir, libraryName);
        log($"Checking: {appDataPath} -> Exists={File.Exists(appDataPath)}");
        if (File.Exists(appDataPath))
            return appDataDir;

        // Location 3: NuGet native package structure (runtimes/{rid}/native/{file})
        // Detect RID — Linux uses glibc (linux-x64/arm64), macOS uses osx
        var isArm = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64;
        // This maps process architecture and OS to the runtime folder name. For example, an Arm64
        // Mac gives runtimes/osx-arm64/native.
        var rid = isArm
            ? (OperatingSystem.IsMacOS() ? "osx-arm64" : "linux-arm64")
            : (OperatingSystem.IsMacOS() ? "osx-x64" : "linux-x64");

        var nugetNativeDir = Path.Combine(baseDir, "runtimes", rid, "native");
        var nugetPath = Path.Combine(nugetNativeDir, libraryName);
        log($"Checking: {nugetPath} -> Exists={File.Exists(nugetPath)}");
        if (File.Exists(nugetPath))
            return nugetNativeDir;

        // Location 4: NuGet native package with AVX subdirectory (x64 only, avx2 is most common)
        if (!OperatingSystem.IsMacOS() && System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64)
        {
            // The first existing variant wins. avx2 is checked before avx and avx512, so a
            // directory containing several variants always yields avx2.
            var avxDirs = new[] { "avx2", "avx", "avx512", "noavx" };
            foreach (var avx in avxDirs)
            {
                var avxDir = Path.Combine(nugetNativeDir, avx);
                var avxPath = Path.Combine(avxDir, libraryName);
                log($"Checking AVX variant: {avxPath} -> Exists={File.Exists(avxPath)}");
                if (File.Exists(avxPath))
                    return avxDir;
            }
        }

        // Location 5: Linux musl variant (check alongside target RID, x64 only)
        if (!OperatingSystem.IsMacOS() && System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64)
        {
            // The musl folder is checked only after every glibc location has missed, and only on
            // x64 Linux.
            var muslBaseDir = Path.Combine(baseDir, "runtimes", "linux-musl-x64", "native");
            var muslAvxDirs = new[] { "avx2", "avx", "avx512", "noavx" };
            foreach (var avx in muslAvxDirs)
            {
                var muslAvxDir = Path.Combine(muslBaseDir, avx);
                var muslPath = Path.Combine(muslAvxDir, libraryName);
                log($"Checking musl variant: {muslPath} -> Exists={File.Exists(muslPath)}");
                if (File.Exists(muslPath))
                    return muslAvxDir;
            }
        }

        // A null return sends the caller to the search-directory fallback.
        log($"Native library not found in any searched location");
        return null;
    }

    /// <summary>
    /// Pre-loads native dependencies (ggml-base, ggml) by full path so the OS
    /// can resolve them when libllama.dylib/.so does dlopen at runtime.
    /// </summary>
    private static void PreLoadNativeDependencies(string nativeLibDir, Action<string> log)
    {
        // Pre-load in dependency order: ggml-base first, then ggml
        var deps = OperatingSystem.IsMacOS()
            ? new[] { "libggml-base.dylib", "libggml.dylib", "libggml-cpu.dylib", "libggml-metal.dylib", "libggml-blas.dylib", "libmtmd.dylib" }
            : new[] { "libggml-base.so", "libggml.so", "libggml-cpu.so", "libmtmd.so" };

        // Dependencies load in array order, so ggml-base comes before ggml, which comes before the
        // backend libraries. A dependency must appear after anything it links against.
        foreach (var dep in deps)
        {
            var depPath = Path.Combine(nativeLibDir, dep);
            // A missing file is not an error, because the set of backend libraries differs by
            // build. For example, metal and blas are listed only for macOS.
            if (!File.Exists(depPath))
            {
                log($"  Dependency not found (optional): {dep}");
                continue;
            }

            try
            {
                // Loading by full path makes the OS treat the library as already present when
                // libllama later resolves it by name. A failure is logged and skipped, so the
                // libllama load itself may still fail afterwards.
                System.Runtime.InteropServices.NativeLibrary.Load(depPath);
                log($"  Pre-loaded: {dep}");
            }
            catch (Exception ex)
            {
                log($"  Failed to pre-load {dep}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Adds subscription AI enrichment service and providers to the service collection.
    /// Gemini is registered first (primary provider); LocalLlama as fallback.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddSubscriptionAI(this IServiceCollection services)
    {
        // Register subscription AI providers
        // Primary: Gemini (cloud, higher quality)
        services.AddTransient<ISubscriptionAIProvider, GeminiSubscriptionAIProvider>();

        // Fallback: Local Llama (on-device, privacy-first)
        services.AddTransient<ISubscriptionAIProvider, LocalLlamaSubscriptionAIProvider>();

        // Register subscription AI enrichment service
        services.AddTransient<ISubscriptionAIEnrichmentService, SubscriptionAIEnrichmentService>();

        return services;
    }
}
