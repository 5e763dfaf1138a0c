/*
 * Detects this machine's processor, memory and NVIDIA GPUs and turns them into a recommended local
 * model size and llama settings. GetCapabilities runs Detect once under a lock and keeps the
 * result until InvalidateCache clears it, so the next call detects again. Detect collects memory
 * and GPU data, picks a size with RecommendModelSize, derives speed, context and warnings from
 * that size with Recommend, and copies everything into one HardwareCapabilitiesDto.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Queries.GetHardwareCapabilities;
using RenlaRa.Infrastructure.AI.LocalLlama;

namespace RenlaRa.Infrastructure.AI.Hardware;

/// <summary>
/// Reads the processor, memory and (NVIDIA, on Linux) GPU of this machine once, and recommends how
/// large a local model it can run and with which settings. The result is kept until
/// InvalidateCache.
/// </summary>
public class HardwareDetectionService : IHardwareDetectionService
{
    private readonly ILogger<HardwareDetectionService> _logger;
    private readonly object _lock = new();
    private HardwareCapabilitiesDto? _cached;

    public HardwareDetectionService(ILogger<HardwareDetectionService> logger)
    {
        _logger = logger;
    }

    public HardwareCapabilitiesDto GetCapabilities()
    {
        lock (_lock)
        {
            // Detection runs inside the lock, so concurrent first callers wait and the machine is
            // probed only once per cache lifetime.
            return _cached ??= Detect();
        }
    }

    public void InvalidateCache()
    {
        lock (_lock)
        {
            _cached = null;
        }
    }

    private HardwareCapabilitiesDto Detect()
    {
        // Memory is what the runtime reports as available to the garbage collector, converted to
        // whole megabytes.
        var memoryMb = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        var gpus = DetectNvidiaGpus();
        // A GPU whose memory could not be read counts as 0 MB in this sum.
        var gpuMemoryMb = gpus.Sum(g => g.MemoryMb);

        // Metal is assumed for Arm64 macOS without probing. CUDA is set whenever an NVIDIA GPU was
        // listed, whatever its memory.
        var info = new HardwareInfo
        {
            TotalSystemMemoryMB = memoryMb,
            ProcessorCount = Environment.ProcessorCount,
            GpuDeviceCount = gpus.Count,
            GpuType = gpus.Count > 0 ? "CUDA" : OperatingSystem.IsMacOS() && RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "Metal" : "None",
            HasGpuAcceleration = gpus.Count > 0 || (OperatingSystem.IsMacOS() && RuntimeInformation.ProcessArchitecture == Architecture.Arm64),
        };
        // The size must be set before Recommend, which parses it back into billions.
        info.RecommendedModelSize = RecommendModelSize(info, gpuMemoryMb);
        var settings = Recommend(info, gpuMemoryMb);

        _logger.LogInformation("Hardware: {Summary}", info.Summary);

        return new HardwareCapabilitiesDto
        {
            ProcessorName = ReadProcessorName(),
            ProcessorCount = info.ProcessorCount,
            TotalSystemMemoryMB = memoryMb,
            HasGpuAcceleration = info.HasGpuAcceleration,
            GpuBackend = info.HasGpuAcceleration ? info.GpuType : "CPU",
            GpuDeviceCount = gpus.Count,
            TotalGpuMemoryMB = gpuMemoryMb,
            GpuDeviceNames = gpus.Select(g => g.Name).ToList(),
            RecommendedGpuLayers = settings.GpuLayerCount,
            RecommendedContextSize = (int)settings.ContextSize,
            RecommendedMaxModelSize = settings.RecommendedMaxModelSize,
            EstimatedTokensPerSecond = settings.EstimatedTokensPerSecond,
            EstimatedTimePerTransaction = settings.EstimatedTimePerTransaction,
            PerformanceWarning = settings.PerformanceWarning,
            Summary = info.Summary
        };
    }

    /// <summary>
    /// Largest model size (in the 3B/7B/14B/32B steps HardwareInfo knows) that fits: a Q4 model
    /// needs roughly 0.6 GB per billion parameters, taken from GPU memory when there is a GPU and
    /// from half the system memory otherwise.
    /// </summary>
    private static string RecommendModelSize(HardwareInfo info, int gpuMemoryMb)
    {
        // The GPU memory total is the budget whenever it is above zero; otherwise half the system
        // memory is used. Example: 16,000 MB of RAM and no GPU give an 8,000 MB budget and "7B",
        // and a 12,000 MB GPU gives "14B".
        var budgetMb = gpuMemoryMb > 0 ? gpuMemoryMb : info.TotalSystemMemoryMB / 2;
        return budgetMb switch
        {
            >= 20_000 => "32B",
            >= 9_000 => "14B",
            >= 5_000 => "7B",
            _ => "3B"
        };
    }

    private static RecommendedLlamaSettings Recommend(HardwareInfo info, int gpuMemoryMb)
    {
        // "14B" becomes 14. The string always comes from RecommendModelSize, so it parses.
        var sizeBillions = int.Parse(info.RecommendedModelSize.TrimEnd('B'));
        // Rough generation speed: a GPU keeps a whole Q4 model in memory; a CPU is bound by its
        // cores and memory bandwidth, and slows with model size.
        var tokensPerSecond = info.HasGpuAcceleration
            ? Math.Max(10, 240 / sizeBillions)
            : Math.Max(1, info.ProcessorCount * 6 / sizeBillions);
        // About 60 generated tokens per categorized transaction.
        var secondsPerTransaction = 60.0 / tokensPerSecond;

        // Example for 7B. With a GPU, max(10, 240 / 7) is 34 tokens per second, and 60 / 34 gives
        // "about 2 seconds". On an 8-core CPU, 8 * 6 / 7 is 6 by integer division, giving "about
        // 10 seconds" and, with at least 8 GB, the no-GPU warning. The low-memory warning takes
        // precedence. The context doubles to 8192 with 16 GB of RAM or 8 GB of GPU memory, and one
        // core is kept out of ThreadCount, never going below 1.
        return new RecommendedLlamaSettings
        {
            UseGpu = info.HasGpuAcceleration,
            GpuLayerCount = info.HasGpuAcceleration ? -1 : 0,
            ContextSize = info.TotalSystemMemoryMB >= 16_000 || gpuMemoryMb >= 8_000 ? 8192u : 4096u,
            MaxTokens = 512,
            ThreadCount = Math.Max(1, info.ProcessorCount - 1),
            EstimatedTokensPerSecond = tokensPerSecond,
            RecommendedMaxModelSize = info.RecommendedModelSize,
            EstimatedTimePerTransaction = secondsPerTransaction < 1 ? "under 1 second" : $"about {secondsPerTransaction:F0} seconds",
            PerformanceWarning = info.TotalSystemMemoryMB < 8_000
                ? "Less than 8 GB of memory: local AI will be slow; a cloud provider is recommended."
                : !info.HasGpuAcceleration && secondsPerTransaction > 5
                    ? "No GPU found: local categorization runs on the CPU and takes several seconds per transaction."
                    : null
        };
    }

    private static string ReadProcessorName()
    {
        try
        {
            if (File.Exists("/proc/cpuinfo"))
            {
                // Linux lists a "model name : ..." line per core; the text after the first colon
                // of the first such line is the name.
                var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name", StringComparison.Ordinal));
                if (line is not null)
                    return line[(line.IndexOf(':') + 1)..].Trim();
            }
        }
        catch (IOException)
        {
        }
        // Without /proc/cpuinfo or a model name line, the PROCESSOR_IDENTIFIER variable (set on
        // Windows) is used, then the process architecture name.
        return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? RuntimeInformation.ProcessArchitecture.ToString();
    }

    /// <summary>
    /// NVIDIA GPUs the Linux driver lists under /proc/driver/nvidia/gpus (name from each
    /// "information" file; memory from /sys when the driver reports it).
    /// </summary>
    private List<(string Name, int MemoryMb)> DetectNvidiaGpus()
    {
        var gpus = new List<(string, int)>();
        const string root = "/proc/driver/nvidia/gpus";
        try
        {
            if (!Directory.Exists(root))
                return gpus;

            // Each folder under the driver path is one GPU. A missing information file or Model
            // line gives the name "NVIDIA GPU".
            foreach (var dir in Directory.GetDirectories(root))
            {
                var infoFile = Path.Combine(dir, "information");
                var name = File.Exists(infoFile)
                    ? File.ReadLines(infoFile).FirstOrDefault(l => l.StartsWith("Model:", StringComparison.Ordinal))?["Model:".Length..].Trim()
                    : null;
                var memoryMb = 0;
                // The GPU folder's name is used as its PCI device folder under /sys. If that file
                // is absent or not a number, the memory stays 0.
                var memFile = Path.Combine("/sys/bus/pci/devices", Path.GetFileName(dir), "mem_info_vram_total");
                if (File.Exists(memFile) && long.TryParse(File.ReadAllText(memFile).Trim(), out var bytes))
                    memoryMb = (int)(bytes / (1024 * 1024));
                gpus.Add((name ?? "NVIDIA GPU", memoryMb));
            }
        }
        catch (IOException ex)
        {
            // An I/O failure ends the scan, and GPUs found before it are still returned.
            _logger.LogDebug(ex, "GPU detection failed");
        }
        return gpus;
    }
}
