/*
 * Holds settings for running a llama model: GPU use and layer count, context size, token limit and
 * thread count, plus speed estimates and warning text.
 */
namespace RenlaRa.Infrastructure.AI.Hardware;

public class RecommendedLlamaSettings
{
    public bool UseGpu { get; set; }
    public int GpuLayerCount { get; set; }
    public uint ContextSize { get; set; } = 4096;
    public int MaxTokens { get; set; } = 512;
    public int ThreadCount { get; set; } = -1;
    public int EstimatedTokensPerSecond { get; set; }
    
    public string RecommendedMaxModelSize { get; set; } = "7B"; 
    public string EstimatedTimePerTransaction { get; set; }
    public string PerformanceWarning { get; set; }
}
