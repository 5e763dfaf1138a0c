namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>Single line in a margin waterfall chart.</summary>
public record WaterfallStepDto
{
    /// <summary>
    /// Declared non-nullable but defaults to null, so every creator must set Label in the
    /// initializer.
    /// </summary>
    public string Label { get; init; } = null!;
    public decimal Amount { get; init; }
    public decimal RunningTotal { get; init; }
    public decimal PercentOfGross { get; init; }
    public bool IsPositive { get; init; }
}
