/*
 * Imports one settlement file for a marketplace account and returns the new settlement's id. It
 * picks a parser by platform and file extension, copies the raw bytes when the stream can seek,
 * parses the file and rejects a settlement id already imported for that account. It then builds a
 * Settlement with one line per parsed line, applies the platform's priority-ordered fee mappings
 * and facilitator tax marks, computes totals and accrual dates, attaches the gzip-compressed raw
 * bytes and commits in one save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;
namespace RenlaRa.Application.Marketplace.Commands.ImportSettlement;

public class ImportSettlementCommandHandler : IRequestHandler<ImportSettlementCommand, Guid>
{
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ISettlementRepository _settlementRepository;
    private readonly IFeeMappingRepository _feeMappingRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// All registered parsers; Handle takes the first that matches both platform and extension, so
    /// registration order decides between two that both match.
    /// </summary>
    private readonly IEnumerable<IMarketplaceSettlementParser> _parsers;
    private readonly MappingEngine _mappingEngine;
    private readonly IAccrualSplitter _accrualSplitter;

    public ImportSettlementCommandHandler(
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ISettlementRepository settlementRepository,
        IFeeMappingRepository feeMappingRepository,
        IUnitOfWork unitOfWork,
        IEnumerable<IMarketplaceSettlementParser> parsers,
        MappingEngine mappingEngine,
        IAccrualSplitter accrualSplitter)
    {
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _settlementRepository = settlementRepository;
        _feeMappingRepository = feeMappingRepository;
        _unitOfWork = unitOfWork;
        _parsers = parsers;
        _mappingEngine = mappingEngine;
        _accrualSplitter = accrualSplitter;
    }

    public async Task<Guid> Handle(ImportSettlementCommand request, CancellationToken cancellationToken)
    {
        var accountId = MarketplaceAccountId.From(request.MarketplaceAccountId);
        var marketplaceAccount = await _marketplaceAccountRepository.GetByIdAsync(accountId, cancellationToken);
        if (marketplaceAccount is null)
        {
            throw new InvalidOperationException("Marketplace account not found.");
        }

        // Path.GetExtension keeps the leading dot, and lowercasing makes the match
        // case-insensitive, e.g. "June.CSV" gives ".csv".
        var extension = Path.GetExtension(request.FileName).ToLowerInvariant();
        var parser = _parsers.FirstOrDefault(p => p.Platform == marketplaceAccount.Platform && p.SupportedExtensions.Contains(extension));
        if (parser is null)
        {
            throw new InvalidOperationException($"No parser found for {marketplaceAccount.Platform} with extension '{extension}'.");
        }

        // 1. Store raw data for drift detection/re-parsing
        byte[]? rawData = null;
        // A non-seekable stream is still parsed, but no raw copy is kept, so no raw data is stored
        // for that settlement.
        if (request.FileStream.CanSeek)
        {
             // Rewinding before the copy captures the whole file, and rewinding after lets the
             // parser start at the first byte; without the second reset the parser would read from
             // the end of the stream.
             request.FileStream.Position = 0;
             using var rawMs = new MemoryStream();
             await request.FileStream.CopyToAsync(rawMs, cancellationToken);
             rawData = rawMs.ToArray();
             request.FileStream.Position = 0;
        }

        // 2. Parse external file
        var parsed = await parser.ParseAsync(request.FileStream, cancellationToken);

        // 3. Check for duplicate settlement
        var existing = await _settlementRepository.GetByExternalIdAsync(accountId, parsed.ExternalSettlementId, cancellationToken);
        // The duplicate check must follow parsing because the external settlement id comes from
        // the file; it only looks within this account.
        if (existing is not null)
        {
            throw new InvalidOperationException($"Settlement '{parsed.ExternalSettlementId}' has already been imported.");
        }

        // 3. Setup currency
        var currency = Currency.FromCodeOrThrow(parsed.CurrencyCode);
        
        // 4. Create settlement aggregate
        var settlement = Settlement.Create(
            marketplaceAccountId: accountId,
            externalSettlementId: parsed.ExternalSettlementId,
            periodStart: parsed.PeriodStart,
            periodEnd: parsed.PeriodEnd,
            netPayout: new Money(parsed.NetPayoutAmount, currency),
            importSource: SettlementImportSource.CsvUpload,
            depositDate: parsed.DepositDate);

        // 4. Add lines
        foreach (var line in parsed.Lines)
        {
            // Every amount uses the currency resolved from the parsed currency code, the same one
            // used for the net payout.
            settlement.AddLine(
                postingDate: line.PostingDate,
                transactionType: line.TransactionType,
                amountDescription: line.AmountDescription,
                amount: new Money(line.Amount, currency),
                orderId: line.OrderId,
                sku: line.Sku,
                marketplace: line.Marketplace);
        }

        // 5. Apply Mappings
        var mappings = await _feeMappingRepository.GetOrderedByPriorityAsync(marketplaceAccount.Platform, cancellationToken);
        var results = _mappingEngine.ApplyMappings(settlement.Lines, mappings);

        foreach (var (line, mappingResult) in results)
        {
            // A line is mapped only when a rule matched and that rule names a target account; a
            // match without one leaves the line unmapped and records no usage.
            if (mappingResult is not null && mappingResult.Rule.TargetAccountId is not null)
            {
                line.ApplyMapping(
                    categoryId: mappingResult.Rule.TargetCategoryId,
                    accountId: mappingResult.Rule.TargetAccountId,
                    lineCategory: mappingResult.Rule.LineCategory,
                    confidence: mappingResult.Confidence,
                    ruleId: mappingResult.Rule.Id);
                // Usage is recorded once per mapped line, so a rule matching three lines records
                // three uses.
                mappingResult.Rule.RecordUsage();
            }
        }


        // 5.5 Apply Marketplace Facilitator tax logic
        if (marketplaceAccount.IsMarketplaceFacilitator)
        {
            foreach (var line in settlement.Lines)
            {
                // Called on every line, mapped or not, and before the totals are computed.
                line.MarkAsMarketplaceFacilitatorTax();
            }
        }
        
        // Totals are computed after mapping and the facilitator tax marks, since a line only
        // counts towards them once its category is set.
        settlement.CalculateSummary();

        // 5.6 Execute Accrual Splitting
        _accrualSplitter.ApplyAccrualDates(settlement, marketplaceAccount.EnableAccrualSplitting);

        // 6. Persist raw settlement data for re-parsing (Drift Detection)
        if (rawData != null)
        {
            var compressed = CompressData(rawData);
            settlement.StoreRawData(compressed);
        }

        // 7. Persist
        await _settlementRepository.AddAsync(settlement, cancellationToken);
        // The settlement is added to the repository, then committed by the unit-of-work save; the
        // Guid returned is its id value.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return settlement.Id.Value;
    }

    private static byte[] CompressData(byte[] data)
    {
        using var ms = new MemoryStream();
        // The inner using block disposes the GZipStream before ToArray, which flushes the final
        // compressed block and the gzip footer; reading the buffer inside the block would give
        // incomplete output.
        using (var gzip = new GZipStream(ms, CompressionLevel.Optimal))
        {
            gzip.Write(data, 0, data.Length);
        }
        return ms.ToArray();
    }
}
