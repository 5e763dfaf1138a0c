using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using System.Text.Json;

namespace RenlaRa.Domain.RealEstate;

// ValuationMethod and ValuationConfidence are declared once, in ValuationMethod.cs and ValuationConfidence.cs.

/// <summary>
/// A consensus property valuation based on multiple sources.
/// </summary>
public class PropertyValuation : AggregateRoot<PropertyValuationId>
{
    /// <summary>
    /// Gets the account ID this valuation belongs to.
    /// </summary>
    public AccountId AccountId { get; private set; } = null!;

    /// <summary>
    /// Gets the valuation date.
    /// </summary>
    public DateOnly ValuationDate { get; private set; }

    /// <summary>
    /// Gets the consensus valuation value.
    /// </summary>
    public Money ConsensusValue { get; private set; } = null!;

    /// <summary>
    /// Gets the method used to calculate the consensus value.
    /// </summary>
    public ValuationMethod Method { get; private set; }

    /// <summary>
    /// Gets the confidence level of the valuation.
    /// </summary>
    public ValuationConfidence Confidence { get; private set; }

    /// <summary>
    /// Gets the list of valuation sources.
    /// </summary>
    public IReadOnlyList<ValuationSource> Sources => _sources.AsReadOnly();

    /// <summary>
    /// Gets any notes about the valuation.
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Gets the sources as a JSON string (for persistence).
    /// </summary>
    public string SourcesJson
    {
        // Serializes the live list on every read, so the JSON always reflects the current sources.
        get => JsonSerializer.Serialize(_sources);
        private set
        {
            // Clearing first means a persisted value replaces any sources rather than adding to
            // them.
            _sources.Clear();
            // Null or empty JSON leaves the list empty, and a JSON null literal also yields an
            // empty list through the fallback.
            if (!string.IsNullOrEmpty(value))
            {
                _sources.AddRange(JsonSerializer.Deserialize<List<ValuationSource>>(value) ?? new List<ValuationSource>());
            }
        }
    }

    private readonly List<ValuationSource> _sources = new();

    /// <summary>
    /// Parameterless constructor for materialization; properties are then filled through their
    /// private setters without the Create checks.
    /// </summary>
    private PropertyValuation() { }

    private PropertyValuation(
        PropertyValuationId id,
        AccountId accountId,
        DateOnly valuationDate,
        Money consensusValue,
        ValuationMethod method,
        ValuationConfidence confidence,
        IEnumerable<ValuationSource> sources,
        string? notes) : base(id)
    {
        AccountId = accountId;
        ValuationDate = valuationDate;
        ConsensusValue = consensusValue;
        Method = method;
        Confidence = confidence;
        // Sources are copied into the private list, so later changes to the caller's collection do
        // not affect this valuation.
        _sources.AddRange(sources);
        Notes = notes;
    }

    /// <summary>
    /// Creates a new property valuation.
    /// </summary>
    public static PropertyValuation Create(
        PropertyValuationId id,
        AccountId accountId,
        DateOnly valuationDate,
        Money consensusValue,
        ValuationMethod method,
        ValuationConfidence confidence,
        IReadOnlyList<ValuationSource> sources,
        string? notes = null)
    {
        // A consensus needs something to rest on, so zero sources throw; the individual source
        // values are not checked.
        if (sources.Count == 0)
        {
            throw new ArgumentException("At least one valuation source is required.", nameof(sources));
        }

        // Zero and negative amounts are rejected; the currency of the Money is not checked.
        if (consensusValue.Amount <= 0)
        {
            throw new ArgumentException("Consensus value must be positive.", nameof(consensusValue));
        }

        return new PropertyValuation(
            id,
            accountId,
            valuationDate,
            consensusValue,
            method,
            confidence,
            sources,
            notes);
    }

    /// <summary>
    /// Updates the valuation data.
    /// </summary>
    public void Update(
        DateOnly valuationDate,
        Money consensusValue,
        ValuationMethod method,
        ValuationConfidence confidence,
        IReadOnlyList<ValuationSource> sources,
        string? notes = null)
    {
        // Validation runs before any field changes, so a rejected update leaves the valuation
        // untouched.
        if (sources.Count == 0)
        {
            throw new ArgumentException("At least one valuation source is required.", nameof(sources));
        }

        if (consensusValue.Amount <= 0)
        {
            throw new ArgumentException("Consensus value must be positive.", nameof(consensusValue));
        }

        ValuationDate = valuationDate;
        ConsensusValue = consensusValue;
        Method = method;
        Confidence = confidence;
        // Sources are replaced, not merged, so the new list is the complete set after update.
        _sources.Clear();
        _sources.AddRange(sources);
        Notes = notes;
    }
}
