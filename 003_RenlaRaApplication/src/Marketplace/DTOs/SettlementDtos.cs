/*
 * Two immutable records with init-only properties carry settlement data out of the application
 * layer, one per parsed line and one summarising an import. They hold values only, with no logic,
 * and reuse the domain's SettlementLineCategory and MappingConfidence enums.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// Data transfer object representing a single parsed settlement line.
/// </summary>
public record SettlementLineDto
{
    public Guid Id { get; init; }
    public DateOnly PostingDate { get; init; }
    public string TransactionType { get; init; }
    public string AmountDescription { get; init; }
    public string? NormalizedDescription { get; init; }
    public decimal Amount { get; init; }
    public string CurrencyCode { get; init; }
    public string? OrderId { get; init; }
    public string? Sku { get; init; }
    public SettlementLineCategory LineCategory { get; init; }
    public MappingConfidence MappingConfidence { get; init; }
    /// <summary>
    /// These ids are nullable and may stay null; the record enforces no link between them and
    /// MappingConfidence.
    /// </summary>
    public Guid? MappedCategoryId { get; init; }
    public Guid? MappedAccountId { get; init; }
    public Guid? AppliedFeeMappingId { get; init; }
    public DateOnly? AccrualDate { get; init; }
    /// <summary>
    /// Plain nullable ints; no month or year range is checked here.
    /// </summary>
    public int? FiscalMonth { get; init; }
    public int? FiscalYear { get; init; }
    public bool IsMarketplaceFacilitatorTax { get; init; }
}

/// <summary>
/// Data transfer object representing the result of a settlement import operation.
/// </summary>
public record SettlementImportResultDto
{
    public Guid SettlementId { get; init; }
    public int TotalLines { get; init; }
    public int MappedLines { get; init; }
    public int UnmappedLines { get; init; }
    public decimal GrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal TotalRefunds { get; init; }
    public decimal NetPayout { get; init; }
    /// <summary>
    /// Success and ErrorMessage are set independently; nothing here ties them together.
    /// </summary>
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
}
