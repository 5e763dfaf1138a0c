/*
 * Carries out the category, fallback and payee steps of transaction import through MediatR
 * requests and a transaction repository. CreateCategoryOnTheFlyAsync walks a colon-separated QBO
 * category path one segment at a time. Each segment is taken from a caller-supplied path-to-id map
 * or an existing category, or else created, and its id is written back into that same map.
 * ApplyFallbackCategoriesAsync uses the map, plus on-the-fly creation, to categorize uncategorized
 * transactions and then saves once. CreatePayeesAsync creates payees not already found, can link
 * them to a mapped category, and reports progress every 50 payees. The map is mutated in place, so
 * entries added by one call are seen by later calls.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Categories.Queries.GetChildCategories;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;
using RenlaRa.Application.Payees.Commands.CreatePayeeMaster;
using RenlaRa.Application.Payees.Commands.SetPayeeDefaults;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Application.Payees.Queries.FindMatchingPayee;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Import.QboMigration.Stages;

/// <summary>
/// Stage 5-6 of QBO migration: Transaction Import.
/// Handles on-the-fly category creation, fallback categorization, and payee creation.
/// </summary>
public class QboTransactionImportStage : IQboTransactionImportStage
{
    private readonly IMediator _mediator;
    private readonly ITransactionRepository _transactionRepository;
    /// <summary>
    /// SaveChangesAsync is called only by ApplyFallbackCategoriesAsync in this class.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<QboTransactionImportStage> _logger;

    public QboTransactionImportStage(
        IMediator mediator,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<QboTransactionImportStage> logger)
    {
        _mediator = mediator;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid?> CreateCategoryOnTheFlyAsync(
        Dictionary<string, Guid> categoryIdMap,
        string categoryPath,
        CancellationToken ct = default)
    {
        try
        {
            _logger.LogInformation("[CATEGORY ON-THE-FLY] Parsing category path: '{CategoryPath}'", categoryPath);

            // Load all existing categories and build a name->category dictionary for parent lookup
            var allCategories = await _mediator.Send(
                new GetAllCategoriesQuery(), ct);
            // Names are grouped case-insensitively and the first of each group is kept, so
            // categories sharing a name under different parents collapse to one entry. This
            // dictionary serves top-level lookup and type hints only.
            var existingByName = allCategories
                .GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // QBO paths use ':' as separator
            var segments = categoryPath.Split(':')
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s))
                .ToArray();

            _logger.LogInformation(
                "[CATEGORY ON-THE-FLY] Path '{CategoryPath}' split into {Count} segments: [{Segments}]",
                categoryPath, segments.Length, string.Join(", ", segments.Select(s => $"'{s}'")));

            // A path made only of separators or spaces, such as " : ", yields no segments and
            // returns null.
            if (segments.Length == 0)
            {
                return null;
            }

            Guid? parentId = null;
            string currentPath = "";
            // The type is inferred once from the whole path, then replaced by the type of any
            // existing category matched along the way. New child categories therefore take their
            // parent's type.
            CategoryType categoryType = QboCategoryTypeInferrer.Infer(categoryPath);

            for (var i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                // The path is rebuilt from trimmed segments, so "Travel : Meals" is looked up as
                // "Travel:Meals"; map keys must be in this form to match.
                currentPath = i == 0 ? segment : $"{currentPath}:{segment}";

                // 1. Check batch map (by full path)
                if (categoryIdMap.TryGetValue(currentPath, out var mappedId))
                {
                    _logger.LogInformation(
                        "[CATEGORY ON-THE-FLY] Segment '{Segment}' (path '{CurrentPath}') found in categoryIdMap -> Id={Id}",
                        segment, currentPath, mappedId);
                    parentId = mappedId;

                    // Try to keep the type consistent using the existing category
                    if (existingByName.TryGetValue(segment, out var existing) &&
                        Enum.TryParse<CategoryType>(existing.Type, ignoreCase: true, out var etype))
                    {
                        categoryType = etype;
                    }
                    continue;
                }

                // 2. Check DB by name (a deeper segment only among the parent's children; the same
                // name may belong to another parent)
                var existingCategory = i == 0
                    ? existingByName.GetValueOrDefault(segment)
                    : (await _mediator.Send(new GetChildCategoriesQuery(parentId!.Value), ct))
                        .FirstOrDefault(c => c.Name.Equals(segment, StringComparison.OrdinalIgnoreCase));
                if (existingCategory is not null)
                {
                    _logger.LogInformation(
                        "[CATEGORY ON-THE-FLY] Segment '{Segment}' (path '{CurrentPath}') found in DB by name -> Id={Id} [WARNING: leaf-name match]",
                        segment, currentPath, existingCategory.Id);
                    // Caching the found id under its full path lets later calls resolve this
                    // prefix from the map without another query.
                    categoryIdMap[currentPath] = existingCategory.Id;
                    parentId = existingCategory.Id;

                    if (Enum.TryParse<CategoryType>(existingCategory.Type, ignoreCase: true, out var etype))
                    {
                        categoryType = etype;
                    }
                    continue;
                }

                // 3. Create new category at this level
                var request = new CreateCategoryRequest
                {
                    Name = segment,
                    Type = categoryType,
                    ParentId = parentId
                };

                // If creation throws, the catch returns null, but segments resolved earlier in
                // this call stay in the map.
                var newId = await _mediator.Send(new CreateCategoryCommand(request), ct);
                categoryIdMap[currentPath] = newId;
                parentId = newId;

                _logger.LogInformation(
                    "[CATEGORY CREATE ON-THE-FLY] Created '{Name}' (path: '{Path}') with ParentId={ParentId}, Id={Id}",
                    segment, currentPath, request.ParentId, newId);
            }

            // Each branch either found currentPath in the map or stored it there, so this lookup
            // succeeds once at least one segment was processed.
            return categoryIdMap.TryGetValue(currentPath, out var finalId) ? finalId : null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to create category on-the-fly for '{CategoryPath}'", categoryPath);
            return null;
        }
    }

    public async Task ApplyFallbackCategoriesAsync(
        Dictionary<Guid, string> transactionsWithFallback,
        Dictionary<string, Guid> categoryIdMap,
        CancellationToken ct = default)
    {
        var fallbackApplied = 0;
        var skipped = 0;

        foreach (var (transactionId, qboCategory) in transactionsWithFallback)
        {
            ct.ThrowIfCancellationRequested();

            // Only blank categories count as skipped; missing or already categorized transactions
            // are passed over without counting.
            if (string.IsNullOrWhiteSpace(qboCategory))
            {
                skipped++;
                continue;
            }

            try
            {
                var transaction = await _transactionRepository.GetByIdAsync(
                    new TransactionId(transactionId), ct);

                if (transaction == null)
                {
                    _logger.LogWarning(
                        "[QBO Fallback] Transaction {TransactionId} not found",
                        transactionId);
                    continue;
                }

                // Skip if already categorized
                if (transaction.CategoryId != null)
                {
                    _logger.LogDebug(
                        "[QBO Fallback] Transaction {TransactionId} already categorized, skipping",
                        transactionId);
                    continue;
                }

                // Look up category by QBO name
                var foundCategoryId = QboCategoryMatcher.FindWithFlexibleMatch(categoryIdMap, qboCategory);

                // Create category on-the-fly if not found
                if (foundCategoryId == null)
                {
                    // Creation adds the new path to the shared map, so later transactions with the
                    // same QBO category resolve without creating it again.
                    foundCategoryId = await CreateCategoryOnTheFlyAsync(
                        categoryIdMap, qboCategory, ct);
                }

                if (foundCategoryId.HasValue)
                {
                    // Apply with QboFallback source
                    transaction.Categorize(
                        new CategoryId(foundCategoryId.Value),
                        CategorySource.Rule,
                        method: "QboFallback",
                        confidence: null);

                    fallbackApplied++;
                    _logger.LogDebug(
                        "[QBO Fallback] Applied QBO category '{Category}' to transaction {TransactionId}",
                        qboCategory, transactionId);
                }
            }
            catch (Exception ex)
            {
                // A failure for one transaction is logged and the loop moves on to the next.
                _logger.LogWarning(ex,
                    "[QBO Fallback] Failed to apply fallback for transaction {TransactionId}",
                    transactionId);
            }
        }

        // Save all fallback categorizations
        if (fallbackApplied > 0)
        {
            await _unitOfWork.SaveChangesAsync(ct);
            _logger.LogInformation(
                "[QBO Fallback] Applied QBO fallback categories to {Count} transactions (skipped {Skipped})",
                fallbackApplied, skipped);
        }
        else
        {
            _logger.LogInformation("[QBO Fallback] No fallback categories needed");
        }
    }

    public async Task<int> CreatePayeesAsync(
        IReadOnlyList<QboPayeeInfo> payees,
        Dictionary<string, Guid> categoryIdMap,
        PayeeOptionsDto payeeOptions,
        IProgress<MigrationProgressDto>? progress = null,
        CancellationToken ct = default)
    {
        if (payees.Count == 0)
        {
            _logger.LogInformation("No payees to create");
            return 0;
        }

        var created = 0;
        var processed = 0;

        foreach (var payee in payees)
        {
            ct.ThrowIfCancellationRequested();

            // Blank names count as processed, but this continue bypasses the progress check below.
            if (string.IsNullOrWhiteSpace(payee.PayeeName))
            {
                processed++;
                continue;
            }

            try
            {
                // Check if payee already exists (case-insensitive)
                var existing = await _mediator.Send(
                    new FindMatchingPayeeQuery(payee.PayeeName), ct);

                Guid? categoryId = null;
                // Linking needs the option turned on, a non-blank most common category and at
                // least 70 percent consistency. The category is then looked up by its name as a
                // map key.
                if (payeeOptions.LinkPayeesToCategories &&
                    !string.IsNullOrWhiteSpace(payee.MostCommonCategory) &&
                    payee.CategoryConsistencyPercent >= 70)
                {
                    categoryIdMap.TryGetValue(payee.MostCommonCategory, out var mappedCategoryId);
                    // A missed lookup leaves Guid.Empty, so a miss and a stored empty id are both
                    // treated as having no category.
                    if (mappedCategoryId != Guid.Empty)
                    {
                        categoryId = mappedCategoryId;
                    }
                }

                if (existing != null)
                {
                    // Best-effort enrichment: if the existing PayeeMaster has no default category
                    // and we've resolved one from the QBO evidence, set it.
                    if (!existing.DefaultCategoryId.HasValue && categoryId.HasValue)
                    {
                        await _mediator.Send(new SetPayeeDefaultsCommand(
                            existing.Id,
                            categoryId.Value,
                            BusinessType: RenlaRa.Domain.Transactions.BusinessType.Business), ct);

                        _logger.LogInformation(
                            "Updated existing PayeeMaster '{PayeeName}' with default category from QBO",
                            payee.PayeeName);
                    }

                    processed++;
                    continue;
                }

                // A new payee is created as Business, with a category id that may be null.
                var command = new CreatePayeeMasterCommand(
                    payee.PayeeName,
                    categoryId,
                    RenlaRa.Domain.Transactions.BusinessType.Business);

                await _mediator.Send(command, ct);
                created++;
            }
            catch (Exception ex)
            {
                // A failed payee still reaches the processed count below but not the created
                // count.
                _logger.LogWarning(ex,
                    "Failed to create payee '{Name}'", payee.PayeeName);
            }

            processed++;

            // Existing and blank payees continue past this check, so a multiple of 50 reached on
            // one of them sends no report.
            if (processed % 50 == 0)
            {
                ReportProgress(progress, processed, payees.Count);
            }
        }

        _logger.LogInformation("Created {Created} payees out of {Total}", created, payees.Count);
        return created;
    }

    /// <summary>
    /// Maps payee progress onto 30 to 40 percent overall with integer division. For example, 50 of
    /// 200 gives 30 + 500 / 200 = 32. Math.Max guards against a zero total.
    /// </summary>
    private static void ReportProgress(
        IProgress<MigrationProgressDto>? progress,
        int processed,
        int total)
    {
        progress?.Report(new MigrationProgressDto
        {
            Phase = MigrationPhase.CreatingPayees,
            OverallProgress = 30 + (10 * processed / Math.Max(1, total)),
            CurrentOperation = $"Creating payees... ({processed}/{total})",
            ItemsProcessed = processed,
            TotalItems = total
        });
    }
}
