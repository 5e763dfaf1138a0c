using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.Interfaces;
using LLama;
using LLama.Common;
using LLama.Sampling;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// This is a hardware snapshot used to choose a local model size. The three Get methods key on the
/// same size strings, so they must stay in step.
/// </summary>
public class HardwareInfo
{
    public int TotalSystemMemoryMB { get; set; }
    public int ProcessorCount { get; set; }
    public int GpuDeviceCount { get; set; }
    public string GpuType { get; set; } = "None";
    public bool HasGpuAcceleration { get; set; }
    /// <summary>
    /// The default is "7B" until detection overrides it.
    /// </summary>
    public string RecommendedModelSize { get; set; } = "7B"; // Default recommendation
    public string Summary
    {
        get
        {
            // GpuType and device count are shown only when acceleration is reported.
            var gpuInfo = HasGpuAcceleration ? $"{GpuType} ({GpuDeviceCount} device(s))" : "CPU only";
            // Integer division truncates. For example, 16383 MB shows as 15GB.
            return $"{gpuInfo}, {TotalSystemMemoryMB / 1024}GB RAM, {ProcessorCount} cores - " +
                   $"Recommended: {RecommendedModelSize} model";
        }
    }

    /// <summary>
    /// Gets the recommended model download URL based on hardware RecommendedModelSize.
    /// </summary>
    /// <returns>Download URL for the recommended model</returns>
    public string GetRecommendedModelUrl()
    {
        // GGUF model download URLs on HuggingFace
        return RecommendedModelSize switch
        {
            "32B" => "https://huggingface.co/Qwen/Qwen2.5-32B-Instruct-GGUF/resolve/main/qwen2.5-32b-instruct-q4_k_m.gguf?download=true",
            "14B" => "https://huggingface.co/Qwen/Qwen2.5-14B-Instruct-GGUF/resolve/main/qwen2.5-14b-instruct-q4_k_m.gguf?download=true",
            "7B" => "https://huggingface.co/Qwen/Qwen2.5-7B-Instruct-GGUF/resolve/main/qwen2.5-7b-instruct-q4_k_m.gguf?download=true",
            _ => "https://huggingface.co/bartowski/Llama-3.2-3B-Instruct-GGUF/resolve/main/Llama-3.2-3B-Instruct-Q4_K_M.gguf?download=true",
        };
    }

    /// <summary>
    /// Gets the recommended model filename based on hardware RecommendedModelSize.
    /// </summary>
    public string GetRecommendedModelFilename()
    {
        // Any size not listed, including misspellings, falls to the 3B file, matching the URL
        // fallback.
        return RecommendedModelSize switch
        {
            "32B" => "qwen2.5-32b-instruct-q4_k_m.gguf",
            "14B" => "qwen2.5-14b-instruct-q4_k_m.gguf",
            "7B" => "qwen2.5-7b-instruct-q4_k_m.gguf",
            _ => "Llama-3.2-3B-Instruct-Q4_K_M.gguf",
        };
    }

    /// <summary>
    /// Gets the recommended model size in GB based on hardware RecommendedModelSize.
    /// </summary>
    public double GetRecommendedModelSizeGB()
    {
        // These are approximate download sizes in GB. An unknown size reports 2.0, matching the 3B
        // fallback.
        return RecommendedModelSize switch
        {
            "32B" => 19.0,
            "14B" => 8.5,
            "7B" => 4.5,
            _ => 2.0,
        };
    }
}
