using System;

namespace RenlaRa.Application.Amazon.DTOs;

/// <summary>
/// Amazon order capture DTO.
/// </summary>
public record AmazonCaptureDto
{
    /// <summary>Id.</summary>
    public Guid Id { get; init; }
    /// <summary>Order id.</summary>
    public string OrderId { get; init; } = null!;
    /// <summary>Shipment id.</summary>
    public string ShipmentId { get; init; } = null!;
    /// <summary>Invoice date.</summary>
    public DateOnly InvoiceDate { get; init; }
    /// <summary>Amount charged.</summary>
    public decimal AmountCharged { get; init; }
    /// <summary>Card last four digits.</summary>
    public string CardLast4 { get; init; } = null!;
    /// <summary>Captured at.</summary>
    public DateTime CapturedAt { get; init; }
    /// <summary>Status.</summary>
    public string Status { get; init; } = null!;
    /// <summary>Matched transaction id.</summary>
    public Guid? MatchedTransactionId { get; init; }
    /// <summary>Match confidence.</summary>
    public int? MatchConfidence { get; init; }
    /// <summary>Match notes.</summary>
    public string? MatchNotes { get; init; }
    /// <summary>Item count.</summary>
    public int ItemCount { get; init; }
}
