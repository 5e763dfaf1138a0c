/*
 * Turns a statement file or raw PDF bytes into text and, for CSV-like content, into parsed
 * transactions. It then matches parsed statement lines against the account's recorded
 * transactions, fetched through a mediator query. Parsing yields a StatementParseResult whose
 * ParsedTransactions can be passed to FindMatchesAsync. That method queries a date window around
 * the statement lines, maps the list items to TransactionDto and hands both sides to the matching
 * service. Every public method catches exceptions, logs them and returns a Failed result with the
 * exception message instead of throwing.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.GetTransactionsByAccount;
using RenlaRa.Domain.Reconciliation.ValueObjects;

namespace RenlaRa.Application.Reconciliation.Coordinators;

/// <summary>
/// Coordinator for parsing statement files (PDF, CSV) and extracting transactions.
/// </summary>
public class StatementParsingCoordinator : IStatementParsingCoordinator
{
    private readonly IMediator _mediator;
    private readonly IStatementParserService _parserService;
    private readonly ITransactionMatchingService _matchingService;
    private readonly ILogger<StatementParsingCoordinator> _logger;

    public StatementParsingCoordinator(
        IMediator mediator,
        IStatementParserService parserService,
        ITransactionMatchingService matchingService,
        ILogger<StatementParsingCoordinator> logger)
    {
        _mediator = mediator;
        _parserService = parserService;
        _matchingService = matchingService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<StatementParseResult> ParseStatementFileAsync(string filePath, string contentType, CancellationToken ct = default)
    {
        try
        {
            _logger.LogDebug("Parsing statement file: {FilePath} ({ContentType})", filePath, contentType);

            // Extract text from file
            var extractedText = await _parserService.ExtractTextAsync(filePath, contentType, ct);

            // Null, empty or whitespace-only text counts as a failed parse, and no structured
            // parsing is attempted.
            if (string.IsNullOrWhiteSpace(extractedText))
            {
                return StatementParseResult.Failed("Statement file is empty or could not be parsed");
            }

            // For CSV files, try to parse transactions directly
            if (IsCsvContentType(contentType))
            {
                // A null or empty parse result falls through to the Extracted return, so a CSV in
                // an unrecognised layout still hands back its text.
                var parsedTransactions = await _parserService.TryParseSimpleCsvAsync(extractedText, ct);

                if (parsedTransactions is not null && parsedTransactions.Count > 0)
                {
                    _logger.LogDebug("Successfully parsed {Count} transactions from CSV", parsedTransactions.Count);
                    return StatementParseResult.Parsed(parsedTransactions, extractedText);
                }
            }

            // For PDF or CSV without structured format, return extracted text
            return StatementParseResult.Extracted(extractedText);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to parse statement file: {FilePath}", filePath);
            return StatementParseResult.Failed(ex.Message);
        }
    }

    /// <inheritdoc />
    public Task<StatementParseResult> ParseStatementBytesAsync(byte[] pdfBytes, CancellationToken ct = default)
    {
        try
        {
            _logger.LogDebug("Parsing PDF from bytes ({Size} bytes)", pdfBytes.Length);

            // The bytes path always treats input as PDF and never attempts CSV parsing, so success
            // always yields an Extracted result with no transactions.
            var extractedText = _parserService.ExtractTextFromPdfBytes(pdfBytes);

            if (string.IsNullOrWhiteSpace(extractedText))
            {
                return Task.FromResult(StatementParseResult.Failed("PDF is empty or could not be parsed"));
            }

            return Task.FromResult(StatementParseResult.Extracted(extractedText));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to parse PDF from bytes");
            return Task.FromResult(StatementParseResult.Failed(ex.Message));
        }
    }

    /// <inheritdoc />
    public async Task<StatementMatchResult> FindMatchesAsync(
        Guid accountId,
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken ct = default)
    {
        try
        {
            _logger.LogDebug(
                "Finding matches for {Count} statement transactions in account {AccountId}",
                statementTransactions.Count, accountId);

            // Get transactions for the period covered by the statement lines
            var dateRange = GetDateRangeFromStatements(statementTransactions);

            // Asks for the first page with up to 1000 items; when the statement list is empty,
            // dateRange is null and is passed to the query as null.
            var query = new GetTransactionsByAccountQuery(accountId, dateRange, 1, 1000);
            var result = await _mediator.Send(query, ct);
            // The query returns list items, while the matching service takes TransactionDto, hence
            // the mapping step.
            var dtos = MapToTransactionDtos(result.Items);

            // Match statement transactions to bank transactions
            var options = TransactionMatchingOptions.Default;
            // Default matching options are used here, and the caller cannot supply others.
            var matches = _matchingService.Match(statementTransactions, dtos, options);
            // Leftover statement lines are derived from the statement list and the matches just
            // found, so they depend on the same options.
            var unmatched = _matchingService.GetUnmatched(statementTransactions, matches);

            _logger.LogDebug(
                "Matched {MatchCount} of {TotalCount} transactions",
                matches.Count, statementTransactions.Count);

            return StatementMatchResult.Ok(matches, unmatched);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to find matches for account {AccountId}", accountId);
            return StatementMatchResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Any content type containing "csv" or "text/plain", case-insensitively, counts, so
    /// "text/plain; charset=utf-8" qualifies and "application/pdf" does not.
    /// </summary>
    private static bool IsCsvContentType(string contentType) =>
        contentType.Contains("csv", StringComparison.OrdinalIgnoreCase) ||
        contentType.Contains("text/plain", StringComparison.OrdinalIgnoreCase);

    private static DateRange? GetDateRangeFromStatements(IReadOnlyList<ParsedStatementTransaction> transactions)
    {
        // An empty statement list yields no range at all rather than a degenerate one.
        if (transactions.Count == 0)
            return null;

        var minDate = transactions.Min(t => t.Date);
        var maxDate = transactions.Max(t => t.Date);

        // Add buffer for date matching
        return DateRange.Custom(minDate.AddDays(-7), maxDate.AddDays(7));
    }

    /// <summary>
    /// Fields the list item does not carry are filled with fixed values: AccountName is always
    /// "Unknown" and CurrencyCode is always "USD"; every other field is copied one-to-one.
    /// </summary>
    private static IReadOnlyList<TransactionDto> MapToTransactionDtos(IReadOnlyList<TransactionListItemDto> items)
    {
        return items.Select(item => new TransactionDto
        {
            Id = item.Id,
            AccountId = item.AccountId,
            AccountName = "Unknown",
            Date = item.Date,
            Amount = item.Amount,
            CurrencyCode = "USD",
            PayeeDisplayName = item.PayeeDisplayName,
            PayeeOriginalName = item.PayeeOriginalName,
            CategoryId = item.CategoryId,
            CategoryName = item.CategoryName,
            CheckNumber = item.CheckNumber,
            Status = item.Status,
            BusinessType = item.BusinessType,
            IsSplit = item.IsSplit,
            IsTransfer = item.IsTransfer,
            TransferPairId = item.TransferPairId,
            TransferAccountName = item.TransferAccountName
        }).ToList();
    }
}
