namespace RenlaRa.Application.Common.Settings;

public class AISettings
{
    public const string SectionName = "AI";

    // Tier enable/disable
    // Tier 0: Memory/Contact learning (no AI, instant)
    // Tier 1: Free web search via DuckDuckGo (no AI, instant)
    // Tier 2: Local LLM via Ollama (requires Ollama installed, privacy-first)
    // Tier 3: In-app local files (models, DLLs, web UI) — experimental, off by default
    // Tier 4: Cloud AI API calls (requires API key, highest confidence)
    public bool EnableTier0 { get; set; } = true;
    public bool EnableTier1 { get; set; } = true;
    public bool EnableTier2 { get; set; } = true;
    public bool EnableTier3 { get; set; } = false; // Off by default
    public bool EnableTier4 { get; set; } = true;

    public bool IsTierEnabled(int tier) => tier switch
    {
        0 => EnableTier0,
        1 => EnableTier1,
        2 => EnableTier2,
        3 => EnableTier3,
        4 => EnableTier4,
        _ => false
    };

    // Thresholds
    public decimal AutoAcceptThreshold { get; set; } = 0.90m; // Auto-accept above 90%
    public decimal MinConfidenceThreshold { get; set; } = 0.90m; // Minimum confidence to suggest

    // Processing
    public int MaxBatchSize { get; set; } = 50;
    public bool LearnFromCorrections { get; set; } = true;
    public bool StoreLearningData { get; set; } = true;

    // Concurrency
    /// <summary>
    /// Maximum number of local (synchronous) AI tiers that may run at the
    /// same time for a single merchant. Defaults to 4 so Tier 0/1/2/3 can
    /// all classify in parallel.
    /// </summary>
    public int MaxConcurrency { get; set; } = 4;

    /// <summary>
    /// Maximum number of concurrent cloud AI provider calls across the entire
    /// application. Default is 10 (safe for Anthropic and OpenAI).
    /// Used to prevent rate limiting when running multiple cloud providers in parallel.
    /// Can be increased for high-quota accounts.
    /// </summary>
    public int CloudProviderConcurrency { get; set; } = 10;

    /// <summary>
    /// When true, run every enabled cloud AI provider in parallel for each
    /// uncertain transaction (uses combined API throughput). When false,
    /// providers run sequentially in priority order (legacy behaviour).
    /// </summary>
    public bool UseParallelCloudProcessing { get; set; } = true;

    /// <summary>
    /// When true, cloud AI results are used first and Tier 2 local LLM is
    /// skipped once a cloud provider responds. Tier 2 still runs when no
    /// cloud provider is available. Disable to merge Tier 2 even after
    /// cloud succeeds (higher latency).
    /// </summary>
    public bool PreferCloudOverLocalLLM { get; set; } = true;

    public int TimeoutSeconds { get; set; } = 10;

    // Web Search Enhancement
    public bool EnableWebSearchEnrichment { get; set; } = true;
    public int EnrichmentCacheDays { get; set; } = 30;

    // Google Search Engine (Primary web search)
    public bool EnableGoogleSearchFallback { get; set; } = true;
    public bool PreferGoogleOverDuckDuckGo { get; set; } = true;
}
