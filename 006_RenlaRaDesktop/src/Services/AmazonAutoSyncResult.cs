/*
 * Carries the outcome of an Amazon auto-sync run: whether it succeeded, the downloaded orders and
 * reconciliation CSV text, any error message, and whether a login was needed.
 */
using System.Net.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Playwright;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Entities;

namespace RenlaRa.Desktop.Services;

public sealed record AmazonAutoSyncResult
{
    public bool Success { get; init; }
    public string? OrdersCsvContent { get; init; }
    public string? ReconciliationCsvContent { get; init; }
    public string? ErrorMessage { get; init; }
    public bool LoginWasRequired { get; init; }
}
