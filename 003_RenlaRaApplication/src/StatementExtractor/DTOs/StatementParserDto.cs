/*
 * Flat read model of a statement parser, using plain types such as a string Status and a Guid Id
 * in place of domain types.
 */
using System;

namespace RenlaRa.Application.StatementExtractor.DTOs;

public record StatementParserDto
{
    public Guid Id { get; init; }

    /// <summary>
    /// null! only silences the nullable warning, so whoever builds the DTO must set BankName and
    /// Status or they stay null.
    /// </summary>
    public string BankName { get; init; } = null!;
    public string? BankFingerprint { get; init; }
    public string? AccountType { get; init; }

    public string Status { get; init; } = null!;
    public int ActiveVersionNumber { get; init; }

    public double Confidence { get; init; }

    public int UsageCount { get; init; } = 0;
    public int SuccessCount { get; init; } = 0;
    public double SuccessRate { get; init; } = 0;

    public string? AzureBlobUrl { get; init; }
    public DateTime? PublishedAt { get; init; }
    public DateTime? LastDownloadedAt { get; init; }

    public string? Notes { get; init; }

    public bool HasScript { get; init; }

    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}
