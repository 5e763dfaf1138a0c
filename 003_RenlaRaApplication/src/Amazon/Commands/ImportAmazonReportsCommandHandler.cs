using System.Linq;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Amazon.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Amazon.Commands;

/// <summary>
/// Handler for ImportAmazonReportsCommand.
/// Parses Amazon CSV files and imports orders and charges to the database.
/// Implements two-pass import:
/// 1. Orders CSV → Create AmazonOrder records
/// 2. Reconciliation CSV → Create AmazonCharge records and link to orders
/// </summary>
public partial class ImportAmazonReportsCommandHandler : IRequestHandler<ImportAmazonReportsCommand, ImportAmazonReportsResult>
{
    private readonly IAmazonAnalyticsCsvParser _ordersParser;
    private readonly AmazonReconciliationCsvParser _reconciliationParser;
    private readonly IAmazonOrderRepository _orderRepository;
    private readonly IAmazonChargeRepository _chargeRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ImportAmazonReportsCommandHandler> _logger;

    public ImportAmazonReportsCommandHandler(
        IAmazonAnalyticsCsvParser ordersParser,
        AmazonReconciliationCsvParser reconciliationParser,
        IAmazonOrderRepository orderRepository,
        IAmazonChargeRepository chargeRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<ImportAmazonReportsCommandHandler> logger)
    {
        _ordersParser = ordersParser;
        _reconciliationParser = reconciliationParser;
        _orderRepository = orderRepository;
        _chargeRepository = chargeRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ImportAmazonReportsResult> Handle(ImportAmazonReportsCommand request, CancellationToken ct)
    {
        _logger.LogInformation("=== Starting Amazon Import ===");
        _logger.LogInformation("Orders CSV provided: {HasOrders} ({Length} chars)",
            !string.IsNullOrWhiteSpace(request.OrdersCsvContent),
            request.OrdersCsvContent?.Length ?? 0);
        _logger.LogInformation("Reconciliation CSV provided: {HasRecon} ({Length} chars)",
            !string.IsNullOrWhiteSpace(request.ReconciliationCsvContent),
            request.ReconciliationCsvContent?.Length ?? 0);

        // Step 1: Parse Orders CSV
        _logger.LogInformation("Parsing Orders CSV...");
        var ordersParseResult = await _ordersParser.ParseAsync(request.OrdersCsvContent, ct);
        if (!ordersParseResult.Success)
        {
            _logger.LogError("Orders CSV parse failed: {Error}", ordersParseResult.ErrorMessage);
            // Parse failures return before anything is added or saved, so a bad file leaves the
            // database untouched.
            return ImportAmazonReportsResult.Failed($"Orders CSV: {ordersParseResult.ErrorMessage ?? "Parse failed"}");
        }
        _logger.LogInformation("Orders CSV parsed: {OrderCount} orders found", ordersParseResult.Orders.Count);

        // Step 2: Parse Reconciliation CSV if provided
        ReconciliationParseResult? reconParseResult = null;
        // Whitespace-only content is treated as no report, which skips charge import and the
        // coverage check.
        if (!string.IsNullOrWhiteSpace(request.ReconciliationCsvContent))
        {
            _logger.LogInformation("Parsing Reconciliation CSV...");
            reconParseResult = _reconciliationParser.Parse(request.ReconciliationCsvContent);
            if (!reconParseResult.Success)
            {
                _logger.LogError("Reconciliation CSV parse failed: {Error}", reconParseResult.ErrorMessage);
                return ImportAmazonReportsResult.Failed($"Reconciliation CSV: {reconParseResult.ErrorMessage ?? "Parse failed"}");
            }
            _logger.LogInformation("Reconciliation CSV parsed: {ChargeCount} charges, {RowsParsed} rows, date range {MinDate} to {MaxDate}",
                reconParseResult.Charges.Count, reconParseResult.RowsParsed, reconParseResult.MinDate, reconParseResult.MaxDate);
        }
        else
        {
            _logger.LogWarning("No Reconciliation CSV provided - multi-order charge matching will not be available");
        }

        // Step 3: Import Orders
        _logger.LogInformation("Importing {Count} orders...", ordersParseResult.Orders.Count);
        var (ordersImported, ordersUpdated, ordersSkipped, orderIdMap) = await ImportOrdersAsync(ordersParseResult.Orders, ct);
        _logger.LogInformation("Orders import complete: {Imported} new, {Updated} updated, {Skipped} skipped",
            ordersImported, ordersUpdated, ordersSkipped);

        // Step 4: Import Charges and Link to Orders (if reconciliation data available)
        var chargesImported = 0;
        var chargesUpdated = 0;
        var chargeOrderLinksCreated = 0;

        // When no reconciliation report was given, the null-conditional comparison is false, so
        // this also covers that case.
        if (reconParseResult?.Charges.Count > 0)
        {
            _logger.LogInformation("Importing {Count} charges and linking to orders...", reconParseResult.Charges.Count);
            (chargesImported, chargesUpdated, chargeOrderLinksCreated) = await ImportChargesAsync(
                reconParseResult.Charges, orderIdMap, ct);
            _logger.LogInformation("Charges import complete: {Imported} new, {Updated} updated, {Links} order links created",
                chargesImported, chargesUpdated, chargeOrderLinksCreated);
        }
        else
        {
            _logger.LogInformation("No charges to import (Reconciliation CSV not provided or empty)");
        }

        // Step 5: Save all changes
        _logger.LogInformation("Saving changes to database...");
        // New orders and charges are saved before steps 6 and 7 because those steps load orders
        // back through repository queries. Rows only added to the unit of work might not be
        // returned by those queries.
        await _unitOfWork.SaveChangesAsync(ct);
        _logger.LogInformation("Database save complete");

        // Step 6: Reinstate previously dismissed orders whose cards are now tracked
        var reinstated = await ReinstateDismissedOrdersForTrackedCardsAsync(ct);
        if (reinstated > 0)
        {
            await _unitOfWork.SaveChangesAsync(ct);
            _logger.LogInformation("Reinstated {Count} previously dismissed orders whose cards are now tracked", reinstated);
        }

        // Step 7: Auto-dismiss orders that can't possibly match any charge
        var dismissed = await AutoDismissUnmatchableOrdersAsync(ct);
        if (dismissed > 0)
        {
            await _unitOfWork.SaveChangesAsync(ct);
            _logger.LogInformation("Auto-dismissed {Count} unmatchable orders", dismissed);
        }

        // Check for warnings
        var minOrderDate = ordersParseResult.Orders.Count > 0 ? ordersParseResult.Orders.Min(o => o.ShipDate) : (DateOnly?)null;
        var maxOrderDate = ordersParseResult.Orders.Count > 0 ? ordersParseResult.Orders.Max(o => o.ShipDate) : (DateOnly?)null;
        var reconciliationComplete = true;
        string? reconciliationWarning = null;

        if (reconParseResult != null && minOrderDate.HasValue && maxOrderDate.HasValue)
        {
            // A warning is raised when the report has no dates or starts later or ends earlier
            // than the orders. For example, a report covering Mar 5–Mar 31 against orders shipped
            // Mar 1–Mar 20 triggers a warning because Mar 5 is after Mar 1.
            if (!reconParseResult.MinDate.HasValue || !reconParseResult.MaxDate.HasValue ||
                reconParseResult.MinDate > minOrderDate || reconParseResult.MaxDate < maxOrderDate)
            {
                reconciliationComplete = false;
                reconciliationWarning = $"Reconciliation report ({reconParseResult.MinDate:MMM d} - {reconParseResult.MaxDate:MMM d, yyyy}) " +
                    $"doesn't fully cover orders ({minOrderDate:MMM d} - {maxOrderDate:MMM d, yyyy}). " +
                    $"Some orders may use amount-based matching.";
            }
        }

        _logger.LogInformation("=== Amazon Import Complete ===");
        _logger.LogInformation("SUMMARY: Orders ({Imported} new, {Updated} updated, {Skipped} skipped), Charges ({ChargesImported} new, {ChargesUpdated} updated, {ChargeLinks} order links)",
            ordersImported, ordersUpdated, ordersSkipped, chargesImported, chargesUpdated, chargeOrderLinksCreated);
        if (reconParseResult != null)
        {
            _logger.LogInformation("Reconciliation report WAS used for charge-to-order linking");
        }
        else
        {
            _logger.LogInformation("Reconciliation report was NOT used (not provided)");
        }

        return ImportAmazonReportsResult.Succeeded(
            ordersImported,
            ordersUpdated,
            ordersSkipped,
            chargesImported,
            chargesUpdated,
            chargeOrderLinksCreated,
            minOrderDate,
            maxOrderDate,
            reconParseResult?.MinDate,
            reconParseResult?.MaxDate,
            reconciliationComplete,
            reconciliationWarning);
    }

    /// <summary>
    /// Import orders from parsed DTOs, returning mapping of Amazon Order IDs to domain IDs.
    /// </summary>
    private async Task<(int imported, int updated, int skipped, Dictionary<string, AmazonOrderId> orderIdMap)>
        ImportOrdersAsync(IReadOnlyList<AmazonOrderDto> orders, CancellationToken ct)
    {
        var imported = 0;
        var updated = 0;
        var skipped = 0;
        var orderIdMap = new Dictionary<string, AmazonOrderId>();

        foreach (var orderDto in orders)
        {
            // The cancellation check sits outside the try, so cancelling ends the whole import
            // instead of being logged as a failed order.
            ct.ThrowIfCancellationRequested();

            try
            {
                // Generate content-based signature for deduplication
                var signature = AmazonOrder.GenerateOrderSignature(
                    orderDto.OrderId,
                    orderDto.ShipDate,
                    orderDto.GrandTotal
                );

                // Check if order already exists by signature
                var existing = await _orderRepository.GetBySignatureAsync(signature, ct);
                if (existing != null)
                {
                    // Map Amazon Order ID to domain ID even if skipped
                    orderIdMap[orderDto.OrderId] = existing.Id;

                    // Update existing order with charge validation fields if changed
                    if (existing.UpdateFromImport(
                        orderDto.PaymentMethod,
                        orderDto.CardLast4,
                        orderDto.ShipTo,
                        orderDto.CostCenter,
                        orderDto.PurchaseOrderNumber,
                        AmazonOrder.ParseStatus(orderDto.Status),
                        orderDto.SubTotal,
                        orderDto.ShippingTotal,
                        orderDto.TaxTotal,
                        orderDto.PaymentAmount))
                    {
                        // Update is called, and counted, only when UpdateFromImport reports a
                        // change. Otherwise the row counts as skipped.
                        _orderRepository.Update(existing);
                        updated++;
                    }
                    else
                    {
                        skipped++;
                    }
                    continue;
                }

                // Map DTO status to domain enum
                var status = AmazonOrder.ParseStatus(orderDto.Status);

                // Create domain entity
                var order = AmazonOrder.Create(
                    orderId: orderDto.OrderId,
                    shipmentId: orderDto.ShipmentId,
                    orderDate: orderDto.OrderDate,
                    shipDate: orderDto.ShipDate,
                    subTotal: orderDto.SubTotal,
                    shippingTotal: orderDto.ShippingTotal,
                    taxTotal: orderDto.TaxTotal,
                    grandTotal: orderDto.GrandTotal,
                    paymentAmount: orderDto.PaymentAmount,
                    paymentMethod: orderDto.PaymentMethod,
                    cardLast4: orderDto.CardLast4,
                    chargeIdentifier: orderDto.ChargeIdentifier,
                    shipTo: orderDto.ShipTo,
                    status: status
                );

                // Set enhanced business metadata
                if (!string.IsNullOrEmpty(orderDto.CostCenter))
                {
                    order.SetCostCenter(orderDto.CostCenter);
                }
                if (!string.IsNullOrEmpty(orderDto.PurchaseOrderNumber))
                {
                    order.SetPurchaseOrderNumber(orderDto.PurchaseOrderNumber);
                }

                // Add items
                foreach (var itemDto in orderDto.Items)
                {
                    order.AddItem(
                        productTitle: itemDto.ProductTitle,
                        quantity: itemDto.Quantity,
                        unitPrice: itemDto.UnitPrice,
                        itemTotal: itemDto.ItemTotal,
                        tax: itemDto.Tax,
                        asin: itemDto.ASIN,
                        seller: itemDto.Seller,
                        amazonCategory: itemDto.AmazonCategory
                    );
                }

                _orderRepository.Add(order);

                // Map Amazon Order ID to domain ID for charge linking
                orderIdMap[orderDto.OrderId] = order.Id;

                imported++;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to import order {OrderId}", orderDto.OrderId);
            }
        }

        return (imported, updated, skipped, orderIdMap);
    }

    /// <summary>
    /// Import charges from parsed DTOs and create order links.
    /// </summary>
    private async Task<(int imported, int updated, int linksCreated)> ImportChargesAsync(
        IReadOnlyList<AmazonChargeDto> charges,
        Dictionary<string, AmazonOrderId> orderIdMap,
        CancellationToken ct)
    {
        var imported = 0;
        var updated = 0;
        var linksCreated = 0;

        foreach (var chargeDto in charges)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                _logger.LogDebug("Processing charge {ChargeId}: {Amount:C} on {Date}, linked to {OrderCount} orders: [{OrderIds}]",
                    chargeDto.ChargeIdentifier, chargeDto.ChargeAmount, chargeDto.ChargeDate,
                    chargeDto.OrderIds.Count, string.Join(", ", chargeDto.OrderIds));

                // Check if charge already exists by deduplication key
                var existing = await _chargeRepository.GetByChargeIdentifierAsync(chargeDto.ChargeIdentifier, ct);
                if (existing != null)
                {
                    _logger.LogDebug("Charge {ChargeId} already exists, updating", chargeDto.ChargeIdentifier);
                    // Update existing charge
                    if (existing.UpdateFromImport(
                        chargeDto.ChargeAmount,
                        chargeDto.CardLast4,
                        chargeDto.PaymentMethod,
                        chargeDto.Currency))
                    {
                        _chargeRepository.Update(existing);
                        updated++;
                    }

                    // Link to any new orders not already linked
                    foreach (var amazonOrderId in chargeDto.OrderIds)
                    {
                        // For an existing charge, only orders present in this import are linked.
                        // Order IDs missing from the map are ignored here, with no database
                        // lookup.
                        if (orderIdMap.TryGetValue(amazonOrderId, out var domainOrderId))
                        {
                            // Only a non-null result from LinkOrder is counted, so links the
                            // charge already had do not inflate the count.
                            if (existing.LinkOrder(domainOrderId) != null)
                            {
                                linksCreated++;
                            }
                        }
                    }
                    continue;
                }

                // Create new charge
                _logger.LogDebug("Creating new charge {ChargeId}", chargeDto.ChargeIdentifier);
                var charge = AmazonCharge.Create(
                    chargeDto.ChargeIdentifier,
                    chargeDto.ChargeDate,
                    chargeDto.ChargeAmount,
                    chargeDto.TransactionType,
                    chargeDto.CardLast4,
                    chargeDto.PaymentMethod,
                    chargeDto.Currency);

                // Link charge to orders
                foreach (var amazonOrderId in chargeDto.OrderIds)
                {
                    // An order from this import links through the map to a single shipment record.
                    // The database lookup below runs only for order IDs not in this import and
                    // links every stored shipment with that ID.
                    if (orderIdMap.TryGetValue(amazonOrderId, out var domainOrderId))
                    {
                        charge.LinkOrder(domainOrderId);
                        linksCreated++;
                    }
                    else
                    {
                        // Order might already exist in database
                        var existingOrders = await _orderRepository.GetByOrderIdAsync(amazonOrderId, ct);
                        // Orders added in this run but not yet saved are already in the map, so
                        // this query only needs to find previously saved orders.
                        if (existingOrders.Count > 0)
                        {
                            foreach (var existingOrder in existingOrders)
                            {
                                charge.LinkOrder(existingOrder.Id);
                                linksCreated++;
                            }
                        }
                        else
                        {
                            _logger.LogDebug("Order {OrderId} referenced by charge {ChargeId} not found",
                                amazonOrderId, chargeDto.ChargeIdentifier);
                        }
                    }
                }

                _chargeRepository.Add(charge);
                imported++;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to import charge {ChargeId}", chargeDto.ChargeIdentifier);
            }
        }

        return (imported, updated, linksCreated);
    }

    /// <summary>
    /// Auto-dismiss for orders that clearly can't match any charge:
    /// duplicate shipments in a series that already has a Completed order,
    /// orders whose CardLast4 doesn't match any tracked card in OtterLedger,
    /// and orders older than 30 days with neither card info nor a charge identifier.
    /// </summary>
    private async Task<int> AutoDismissUnmatchableOrdersAsync(CancellationToken ct)
    {
        var unmatchedOrders = await _orderRepository.GetUnmatchedAsync(ct);
        // With nothing unmatched, no accounts are loaded and nothing changes.
        if (unmatchedOrders.Count == 0) return 0;

        // Build set of tracked card last-4 digits from all non-deleted accounts.
        // This trusts the user's OtterLedger data (nicknames like "Operating (3007)",
        // "Stripe (8-2015)", etc.) rather than trying to map Amazon's last-4 to card brands.
        var trackedCards = await BuildTrackedCardSetAsync(ct);
        _logger.LogDebug("Tracked card last-4 digits: {Cards}", string.Join(", ", trackedCards));

        // Build set of Amazon Order IDs that have at least one Completed order.
        // Unmatched orders in these series are duplicate shipments of what
        // Amazon already charged for.
        var completedOrderIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var order in unmatchedOrders)
        {
            // Every stored record sharing the order ID is checked, including ones not in the
            // unmatched list. A single Completed shipment then marks all unmatched shipments of
            // that order as duplicates.
            var seriesOrders = await _orderRepository.GetByOrderIdAsync(order.OrderId, ct);
            if (seriesOrders.Any(o => o.MatchStatus == AmazonMatchStatus.SplitCreated))
            {
                completedOrderIds.Add(order.OrderId);
            }
        }

        var dismissed = 0;

        foreach (var order in unmatchedOrders)
        {
            // Orders in series that already have Completed matches are duplicate shipments.
            if (completedOrderIds.Contains(order.OrderId))
            {
                order.Dismiss("Duplicate shipment — already matched via charge");
                _orderRepository.Update(order);
                dismissed++;
                _logger.LogDebug("Auto-dismissed ghost shipment: {OrderId} (ship {ShipDate})", order.OrderId, order.ShipDate);
                continue;
            }

            var orderCard = order.CardLast4?.Trim();

            // Rule 1: Order has card info, but that card isn't tracked in OtterLedger
            // (trust user's account data — card was never used for charges)
            if (!string.IsNullOrEmpty(orderCard) && orderCard != "N/A"
                && !trackedCards.Contains(orderCard))
            {
                order.Dismiss($"Card {orderCard} not tracked in OtterLedger");
                _orderRepository.Update(order);
                dismissed++;
                _logger.LogDebug("Auto-dismissed untracked card: {OrderId} (card {Card})", order.OrderId, orderCard);
                continue;
            }

            // Rule 2: No card info AND no charge identifier (both are empty/N/A)
            if ((string.IsNullOrEmpty(orderCard) || orderCard == "N/A"))
            {
                // Safety guard: a fresh import may not have CC data yet because the
                // Amazon settlement report hasn't posted it. Only dismiss when the order
                // is old enough that the report should already have data (>30 days).
                if ((string.IsNullOrEmpty(order.ChargeIdentifier) || order.ChargeIdentifier == "N/A"))
                {
                    // This is the whole-day difference between today's local date and the ship
                    // date. An order shipped on the 1st is 30 days old on the 31st and is still
                    // kept. On the 32nd day it is 31 days old and gets dismissed.
                    var daysSinceShip = DateOnly.FromDateTime(DateTime.Today).DayNumber - order.ShipDate.DayNumber;
                    if (daysSinceShip > 30)
                    {
                        order.Dismiss("No card or charge identifier — cannot match");
                        _orderRepository.Update(order);
                        dismissed++;
                        _logger.LogDebug("Auto-dismissed orphaned order: {OrderId} (no card, no charge ID, {Age} days old)",
                            order.OrderId, daysSinceShip);
                    }
                    else
                    {
                        _logger.LogDebug("Skipping Rule 3 for recent order: {OrderId} (only {Age} days old, waiting for payment info)",
                            order.OrderId, daysSinceShip);
                    }
                }
            }
        }

        return dismissed;
    }

    /// <summary>
    /// Extract last4 from an account. Prefers the AccountNumber value object
    /// (structured masked-number storage, e.g. "***-3007"). Falls back to
    /// extracting from the name for legacy accounts mid-migration.
    /// </summary>
    private static string? ExtractLast4FromAccount(Account account)
    {
        // Prefer structured AccountNumber value object
        if (account.AccountNumber != null && !string.IsNullOrEmpty(account.AccountNumber.LastFourDigits))
        {
            // Trim('*') strips only leading and trailing asterisks. "***3007" yields "3007", but
            // "***-3007" yields "-3007". That fails the four-digit check, so the account name is
            // tried instead.
            var last4 = account.AccountNumber.LastFourDigits.Trim('*');
            if (last4.Length == 4 && last4.All(char.IsDigit))
                return last4;
        }

        // Fallback: extract from name for accounts not yet migrated to AccountNumber
        var match = AccountNameLast4Regex().Match(account.Name);
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// Matches the end of an account name that has a trailing 4-digit suffix.
    /// Accepts: " - 8226", "(8226)", "-8226)" (closing paren consumed).
    /// Requires a delimiter (hyphen, space, or open-paren) before the last 4
    /// digits so suffixes like "(1099)" or "- 1099)" match while digits
    /// glued to other text don't false-positive.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"[-\s(](\d{4})\)?$")]
    private static partial System.Text.RegularExpressions.Regex AccountNameLast4Regex();

    /// <summary>
    /// Matches the dismiss note written for untracked cards and captures the card last4.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^Card (\d{4}) not tracked")]
    private static partial System.Text.RegularExpressions.Regex CardNotTrackedNoteRegex();

    /// <summary>
    /// Reinstate previously dismissed orders whose card is now tracked in OtterLedger.
    /// Scans AmazonMatchStatus.Dismissed orders, extracts the card last4 from the
    /// dismiss note (format: "Card XXXX not tracked in OtterLedger"), and reverts
    /// orders whose card now appears in the tracked card set.
    /// </summary>
    private async Task<int> ReinstateDismissedOrdersForTrackedCardsAsync(CancellationToken ct)
    {
        var dismissedOrders = await _orderRepository.GetByMatchStatusAsync(AmazonMatchStatus.Dismissed, ct);
        if (dismissedOrders.Count == 0) return 0;

        var trackedCards = await BuildTrackedCardSetAsync(ct);
        // With no tracked cards, no captured last-4 can be in the set, so the loop is skipped.
        if (trackedCards.Count == 0) return 0;

        var reinstated = 0;

        foreach (var order in dismissedOrders)
        {
            // This pattern must keep matching the note written at line 451. If that wording
            // changes, older dismissals can no longer be found and restored. For example, "Card
            // 3007 not tracked in …" captures "3007". Notes from the other dismissal reasons never
            // match, so those orders stay dismissed.
            var noteMatch = CardNotTrackedNoteRegex().Match(order.MatchNotes ?? string.Empty);
            if (!noteMatch.Success) continue;

            var dismissedCard = noteMatch.Groups[1].Value;
            if (trackedCards.Contains(dismissedCard))
            {
                order.RestoreFromDismissal();
                _orderRepository.Update(order);
                reinstated++;
                _logger.LogInformation("Reinstated order {OrderId}: card {Card} is now tracked", order.OrderId, dismissedCard);
            }
        }

        return reinstated;
    }

    /// <summary>
    /// Build a set of unique last-4 digits from all tracked OtterLedger accounts.
    /// This trusts the user's account nicknames rather than trying to map
    /// Amazon's last-4 to card brand names (Visa, Mastercard, etc.).
    /// </summary>
    private async Task<HashSet<string>> BuildTrackedCardSetAsync(CancellationToken ct)
    {
        var accounts = await _accountRepository.GetActiveAccountsAsync(ct);
        // The set ignores case so lookups match the tracked set used in the dismissal rules.
        // Duplicate last-4 values from several accounts collapse into one entry.
        var cards = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var account in accounts)
        {
            var last4 = ExtractLast4FromAccount(account);
            if (last4 != null) cards.Add(last4);
        }
        return cards;
    }
}
