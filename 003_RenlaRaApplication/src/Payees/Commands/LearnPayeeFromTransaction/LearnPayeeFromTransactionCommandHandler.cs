/*
 * Turns a display name and an imported payee string into a PayeeMaster, then can relink and
 * recategorize similar transactions. The payee is found by pattern, found by normalized display
 * name, or created new. All payee and transaction changes are made first, and one SaveChangesAsync
 * call follows them. The result gives the payee's ID, whether it was newly created, and how many
 * transactions were touched.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.LearnPayeeFromTransaction;

/// <summary>
/// Handler for LearnPayeeFromTransactionCommand.
/// Creates or updates a payee and optionally applies categorization to transactions.
/// </summary>
public class LearnPayeeFromTransactionCommandHandler
    : IRequestHandler<LearnPayeeFromTransactionCommand, LearnPayeeResult>
{
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<LearnPayeeFromTransactionCommandHandler> _logger;

    public LearnPayeeFromTransactionCommandHandler(
        IPayeeMasterRepository payeeMasterRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<LearnPayeeFromTransactionCommandHandler> logger)
    {
        _payeeMasterRepository = payeeMasterRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<LearnPayeeResult> Handle(
        LearnPayeeFromTransactionCommand command,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "Learning payee from transaction: DisplayName='{DisplayName}', OriginalPattern='{OriginalPattern}', CategoryId={CategoryId}",
            command.DisplayName, command.OriginalPattern, command.DefaultCategoryId);

        // Normalize the original pattern for matching
        var normalizedPattern = PayeeMaster.NormalizeName(command.OriginalPattern);
        // The display-name form drives the name lookup, and the pattern form feeds
        // RecordPatternMatch and the similar-transaction search. The pattern lookup and AddPattern
        // receive the raw OriginalPattern instead.
        var normalizedDisplayName = PayeeMaster.NormalizeName(command.DisplayName);

        // Check for existing PayeeMaster by pattern or normalized display name
        var existingByPattern = await _payeeMasterRepository.FindByPatternAsync(command.OriginalPattern, cancellationToken);
        // Both lookups always run, but the pattern match wins: a name match is used only when no
        // payee already owns this pattern, or when another payee already carries the display name,
        // which renaming the pattern's payee would repeat.
        var existingByName = await _payeeMasterRepository.GetByNormalizedNameAsync(normalizedDisplayName, cancellationToken);

        PayeeMaster payeeMaster;
        bool wasCreated;

        // Example: if the pattern belongs to payee A and the display name normalizes to payee B's
        // name, this test fails and the next branch attaches the pattern to B, leaving A
        // untouched. If both lookups return A, or only the pattern lookup hits, A is updated here.
        if (existingByPattern is not null && (existingByName is null || existingByName.Id == existingByPattern.Id))
        {
            // Update existing PayeeMaster
            payeeMaster = existingByPattern;
            wasCreated = false;

            _logger.LogDebug(
                "Found existing PayeeMaster by pattern: {PayeeMasterId} '{Name}'",
                payeeMaster.Id.Value, payeeMaster.Name);

            // Update name if different
            if (!string.Equals(payeeMaster.Name, command.DisplayName, StringComparison.OrdinalIgnoreCase))
            {
                // The comparison above ignores case, so "ACME" against a stored "Acme" keeps the
                // stored name; only a real spelling change reaches UpdateName.
                payeeMaster.UpdateName(command.DisplayName);
                _logger.LogDebug("Updated PayeeMaster name to '{NewName}'", command.DisplayName);
            }

            // Set default category if provided and none is set yet
            if (command.DefaultCategoryId.HasValue && payeeMaster.DefaultCategoryId is null)
            {
                // An existing default category is never replaced here; the command's category only
                // fills an empty one.
                payeeMaster.SetDefaultCategory(new CategoryId(command.DefaultCategoryId.Value));
                _logger.LogDebug("Set PayeeMaster default category to {CategoryId}", command.DefaultCategoryId);
            }

            // Record pattern match
            payeeMaster.RecordPatternMatch(normalizedPattern);

            await _payeeMasterRepository.UpdateAsync(payeeMaster, cancellationToken);
        }
        else if (existingByName is not null)
        {
            // Found by normalized name but not by pattern - add the new pattern
            payeeMaster = existingByName;
            wasCreated = false;

            _logger.LogDebug(
                "Found existing PayeeMaster by name: {PayeeMasterId} '{Name}'",
                payeeMaster.Id.Value, payeeMaster.Name);

            // Load patterns and add the new one
            var withPatterns = await _payeeMasterRepository.GetByIdWithPatternsAsync(payeeMaster.Id, cancellationToken);
            // If the reload with patterns returns null, no pattern is added, but the category step
            // and UpdateAsync below still run on the instance found by name.
            if (withPatterns is not null)
            {
                payeeMaster = withPatterns;
                payeeMaster.AddPattern(command.OriginalPattern, false);
                _logger.LogDebug("Added pattern '{Pattern}' to PayeeMaster", command.OriginalPattern);
            }

            // Set default category if provided and none is set yet
            if (command.DefaultCategoryId.HasValue && payeeMaster.DefaultCategoryId is null)
            {
                payeeMaster.SetDefaultCategory(new CategoryId(command.DefaultCategoryId.Value));
                _logger.LogDebug("Set PayeeMaster default category to {CategoryId}", command.DefaultCategoryId);
            }

            await _payeeMasterRepository.UpdateAsync(payeeMaster, cancellationToken);
        }
        else
        {
            // Create new PayeeMaster
            var categoryId = command.DefaultCategoryId.HasValue
                ? new CategoryId(command.DefaultCategoryId.Value)
                : null;

            payeeMaster = PayeeMaster.CreateFromImport(
                command.DisplayName,
                command.OriginalPattern,
                categoryId);

            // A payee created through this command is marked user-edited right after creation and
            // before it is added.
            payeeMaster.MarkAsUserEdited();

            await _payeeMasterRepository.AddAsync(payeeMaster, cancellationToken);

            // True only on this branch; both reuse branches set it false.
            wasCreated = true;

            _logger.LogInformation(
                "Created new PayeeMaster: {PayeeMasterId} '{Name}' with pattern '{Pattern}'",
                payeeMaster.Id.Value, payeeMaster.Name, command.OriginalPattern);
        }

        // Stays 0 when ApplyToExisting is false, so the result then reports no updated
        // transactions.
        var updatedCount = 0;

        // Apply to existing transactions if requested
        if (command.ApplyToExisting)
        {
            var sourceTransactionId = command.SourceTransactionId.HasValue
                ? new TransactionId(command.SourceTransactionId.Value)
                : null;

            // The search gets the normalized pattern and the optional source transaction ID, which
            // is null when the command carries none.
            var similarTransactions = await _transactionRepository.FindBySimilarPayeeAsync(
                normalizedPattern,
                sourceTransactionId,
                cancellationToken);

            foreach (var transaction in similarTransactions)
            {
                // Each returned transaction gets the new display name and a link to this payee,
                // whether or not a category is supplied.
                transaction.UpdatePayeeDisplayName(command.DisplayName);
                transaction.LinkPayee(payeeMaster.Id, command.DisplayName);

                // Without a default category, no Categorize call is made. With one, every matched
                // transaction gets it with CategorySource.Rule and nulls for the last two
                // arguments.
                if (command.DefaultCategoryId.HasValue)
                {
                    transaction.Categorize(
                        new CategoryId(command.DefaultCategoryId.Value),
                        CategorySource.Rule,
                        null,
                        null);
                }

                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
                // Counts every matched transaction, categorized or not; for example, three matches
                // with no category still report 3.
                updatedCount++;
            }

            _logger.LogInformation(
                "Applied payee learning to {Count} existing transactions",
                updatedCount);
        }

        // One save follows both the payee change and every transaction update. If it throws, no
        // result is returned.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return new LearnPayeeResult(
            payeeMaster.Id.Value,
            wasCreated,
            updatedCount);
    }
}
