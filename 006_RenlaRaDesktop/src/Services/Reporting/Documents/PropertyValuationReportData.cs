/*
 * Holds the values for a property valuation report as init-only objects: one record of property
 * facts, valuation summary and purchase figures, plus lists of per-source estimates and dated
 * history entries, all set at construction and only read afterwards.
 */
namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class PropertyValuationReportData
{
    // --- Property facts ---
    public string AccountName { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    public string City { get; init; } = string.Empty;
    public string State { get; init; } = string.Empty;
    public string Zip { get; init; } = string.Empty;
    public string PropertyType { get; init; } = string.Empty;
    /// <summary>
    /// These numeric facts stay null when not supplied, while the string fields default to empty.
    /// </summary>
    public int? Bedrooms { get; init; }
    public decimal? Bathrooms { get; init; }
    public int? SquareFeet { get; init; }
    public int? YearBuilt { get; init; }
    public decimal? LotSizeAcres { get; init; }

    // --- Valuation summary ---
    public decimal ConsensusValue { get; init; }
    public string LastUpdated { get; init; } = string.Empty;
    public string Confidence { get; init; } = string.Empty;

    // --- Purchase context (optional) ---
    public decimal PurchasePrice { get; init; }
    public DateOnly? PurchaseDate { get; init; }
    /// <summary>
    /// Appreciation and its percentage are stored as given; nothing here derives them from
    /// PurchasePrice and ConsensusValue.
    /// </summary>
    public decimal Appreciation { get; init; }
    public decimal AppreciationPercent { get; init; }

    // --- Sources breakdown ---
    public List<ValuationSourceItem> Sources { get; init; } = new();

    // --- Valuation history ---
    public List<ValuationHistoryItem> History { get; init; } = new();
}

public class ValuationSourceItem
{
    public string SourceName { get; init; } = string.Empty;
    public decimal EstimatedValue { get; init; }
    public DateTime RetrievedAt { get; init; }
}

public class ValuationHistoryItem
{
    public DateOnly ValuationDate { get; init; }
    public decimal ConsensusValue { get; init; }
    public string Method { get; init; } = string.Empty;
    public string Confidence { get; init; } = string.Empty;
    public string? Notes { get; init; }
}
