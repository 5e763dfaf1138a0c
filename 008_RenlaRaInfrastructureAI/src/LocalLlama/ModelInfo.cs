using System.Text.RegularExpressions;

namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// Model information parsed from filename using {family}_{size}b_{quant}_{type}.gguf convention.
/// </summary>
public class ModelInfo
{
    /// <summary>
    /// Full path to the model file.
    /// </summary>
    public required string FilePath { get; init; }

    /// <summary>
    /// File name without path (e.g., "qwen_3b_q4_k_m_instruct.gguf").
    /// </summary>
    public string FileName => Path.GetFileName(FilePath);

    /// <summary>
    /// Model family (e.g., "qwen", "mistral", "llama", "phi", "gemma").
    /// </summary>
    public required string Family { get; init; }

    /// <summary>
    /// Parameter count in billions (e.g., 2, 3, 7, 8, 13, 20).
    /// </summary>
    public required int SizeBillions { get; init; }

    /// <summary>
    /// Quantization level (e.g., "Q4", "Q8", "FP16", "Q4_K_M").
    /// </summary>
    public required string Quantization { get; init; }

    /// <summary>
    /// Whether this is an instruction/chat-tuned model.
    /// </summary>
    public bool IsInstruct { get; init; }

    /// <summary>
    /// File size in bytes.
    /// </summary>
    public long FileSizeBytes { get; init; }

    /// <summary>
    /// File size in gigabytes.
    /// </summary>
    public double FileSizeGB => FileSizeBytes / (1024.0 * 1024 * 1024);

    /// <summary>
    /// Capability score for sorting models. Higher = more capable.
    /// Formula: (billions × 100) + family_bonus + quantization_bonus + instruct_bonus
    /// </summary>
    public int CapabilityScore { get; init; }

    /// <summary>
    /// Human-readable display name (e.g., "QWEN 3B (Q4)").
    /// </summary>
    public string DisplayName => $"{Family.ToUpperInvariant()} {SizeBillions}B ({Quantization})";

    /// <summary>
    /// Parses a model file using the {family}_{size}b_{quant}_{type}.gguf convention.
    /// Returns null if the filename doesn't match the convention.
    /// </summary>
    public static ModelInfo? FromFile(string filePath)
    {
        // Missing files yield null rather than throwing, so callers treat them like unparseable
        // names.
        if (!File.Exists(filePath))
            return null;

        // Lower-casing here makes every Contains check below case-sensitive-safe without extra
        // options.
        var fileName = Path.GetFileName(filePath).ToLowerInvariant();

        // Detect model family
        var family = DetectFamily(fileName);
        // Files from families not listed in DetectFamily are skipped entirely, whatever their size
        // or quantisation.
        if (family == null)
            return null; // Not a recognized model

        // Parse size in billions (e.g., "2b", "7b", "13b")
        var sizeMatch = Regex.Match(fileName, @"(\d+)b", RegexOptions.IgnoreCase);
        // The first run of digits followed by "b" wins, so a name like "qwen2_7b" yields 2, not 7;
        // keep the size token ahead of other digit-b runs.
        if (!sizeMatch.Success)
            return null; // Can't determine size

        // int.Parse throws on a digit run too long for Int32, so an absurdly long number in a file
        // name aborts the whole scan.
        var sizeBillions = int.Parse(sizeMatch.Groups[1].Value);

        // Parse quantization (e.g., "q4", "q8", "fp16", "q4_k_m")
        var quantMatch = Regex.Match(fileName, @"(q\d+[_\w]*|fp16|fp32|f16|f32)", RegexOptions.IgnoreCase);
        // Unmatched quantisation becomes "Unknown", which scores the same as the Q4 baseline.
        var quantization = quantMatch.Success ? quantMatch.Groups[1].Value.ToUpperInvariant() : "Unknown";

        // Detect if instruct-tuned
        var isInstruct = fileName.Contains("instruct") || fileName.Contains("chat");

        var fileInfo = new FileInfo(filePath);
        // Example: qwen_7b_q4_k_m_instruct scores 700 + 20 + 0 + 50 = 770.
        var capabilityScore = CalculateCapabilityScore(family, sizeBillions, quantization, isInstruct);

        return new ModelInfo
        {
            FilePath = filePath,
            Family = family,
            SizeBillions = sizeBillions,
            Quantization = quantization,
            IsInstruct = isInstruct,
            FileSizeBytes = fileInfo.Length,
            CapabilityScore = capabilityScore
        };
    }

    /// <summary>
    /// Detects model family from filename.
    /// </summary>
    private static string? DetectFamily(string fileName)
    {
        // Order matters: the first matching substring wins, so a name containing both "qwen" and
        // "llama" is classed as qwen.
        if (fileName.Contains("qwen"))
            return "qwen";
        if (fileName.Contains("mistral"))
            return "mistral";
        if (fileName.Contains("llama"))
            return "llama";
        if (fileName.Contains("phi"))
            return "phi";
        if (fileName.Contains("gemma"))
            return "gemma";
        if (fileName.Contains("deepseek"))
            return "deepseek";

        return null;
    }

    /// <summary>
    /// Calculates a capability score for sorting. Higher = better.
    /// </summary>
    private static int CalculateCapabilityScore(string family, int sizeBillions, string quantization, bool isInstruct)
    {
        // Base score: parameter count (most important)
        var score = sizeBillions * 100;

        // Family bonus
        score += family switch
        {
            "qwen" => 20,
            "deepseek" => 15,
            "mistral" => 10,
            "llama" => 5,
            "phi" => 0,
            "gemma" => 0,
            _ => 0
        };

        // Quantization adjustment (lower quantization = lower quality)
        var quantUpper = quantization.ToUpperInvariant();
        // Quantization is already upper-cased by FromFile; upper-casing again keeps the method
        // correct for other callers.
        score += quantUpper switch
        {
            "FP32" or "F32" => 25,      // Highest quality
            "FP16" or "F16" => 20,      // High quality
            _ when quantUpper.StartsWith("Q8") => 15,  // 8-bit
            _ when quantUpper.StartsWith("Q6") => 10,  // 6-bit
            _ when quantUpper.StartsWith("Q5") => 5,   // 5-bit
            _ when quantUpper.StartsWith("Q4") => 0,   // 4-bit (baseline)
            _ when quantUpper.StartsWith("Q3") => -10, // 3-bit
            _ when quantUpper.StartsWith("Q2") => -20, // 2-bit (lowest)
            _ => 0
        };

        // Instruct model bonus
        if (isInstruct)
            score += 50;

        // Size dominates: any bonus total is at most 95, so one extra billion parameters outweighs
        // all bonuses combined.
        return score;
    }
}
