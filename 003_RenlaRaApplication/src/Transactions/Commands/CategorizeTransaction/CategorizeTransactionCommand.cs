/*
 * Records a user's manual category choice for one transaction, adjusts its business type when
 * needed, commits, and then passes the choice to the AI categorization service if one was
 * supplied. The handler loads the transaction and checks that the category exists, throwing
 * NotFoundException for either one before anything changes. Learning errors are only logged, so
 * they never reach the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.CategorizeTransaction;

/// <summary>
/// Command to manually categorize a transaction.
/// This will train the ML model to learn from the user's decision.
/// </summary>
public record CategorizeTransactionCommand(
    Guid TransactionId,
    Guid CategoryId,
    BusinessType BusinessType = BusinessType.Personal,
    decimal? BusinessPortion = null
) : ICommand<Unit>;

/// <summary>
/// Handler for categorizing a transaction.
/// </summary>
public class CategorizeTransactionCommandHandler : IRequestHandler<CategorizeTransactionCommand, Unit>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional; when it is null, the learning step returns immediately and Handle still completes
    /// normally.
    /// </summary>
    private readonly IAICategorizationService? _aiCategorizationService;
    private readonly ILogger<CategorizeTransactionCommandHandler> _logger;

    /// <summary>
    /// The AI service parameter defaults to null, so the handler can be built without it.
    /// </summary>
    public CategorizeTransactionCommandHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<CategorizeTransactionCommandHandler> logger,
        IAICategorizationService? aiCategorizationService = null)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
        _aiCategorizationService = aiCategorizationService;
    }

    public async Task<Unit> Handle(CategorizeTransactionCommand command, CancellationToken cancellationToken)
    {
        var transactionId = Domain.Transactions.TransactionId.From(command.TransactionId);

        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);
        if (transaction == null)
        {
            throw new NotFoundException("Transaction", command.TransactionId);
        }

        // Validate category exists
        var categoryId = Domain.Transactions.CategoryId.From(command.CategoryId);
        // Only existence is checked and the category itself is not loaded; this check runs after
        // the transaction lookup, so a missing transaction is reported first.
        var categoryExists = await _categoryRepository.ExistsAsync(categoryId, cancellationToken);
        if (!categoryExists)
        {
            throw new NotFoundException("Category", command.CategoryId);
        }

        // Apply manual categorization
        transaction.Categorize(
            categoryId,
            source: CategorySource.Manual);

        // Set business type if specified, or put a business transaction back to Personal
        if (command.BusinessType != BusinessType.Personal || transaction.BusinessType != BusinessType.Personal)
        {
            // Examples: Business on a Personal transaction sets Business with the given portion;
            // Personal on a Business transaction resets it to Personal, passing whatever
            // BusinessPortion came in; Personal on a Personal transaction skips this call, so any
            // BusinessPortion is ignored.
            transaction.SetBusinessType(command.BusinessType, null, command.BusinessPortion);
        }

        await _transactionRepository.UpdateAsync(transaction, cancellationToken);
        // The commit comes before learning, so the categorization stays stored even when the
        // learning step fails.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // ML Learning: Explicitly trigger learning from user's manual categorization
        await LearnFromCategorizationAsync(
            command.TransactionId,
            command.CategoryId,
            command.BusinessType,
            cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// Triggers explicit ML learning from the user's manual categorization.
    /// </summary>
    private async Task LearnFromCategorizationAsync(
        Guid transactionId,
        Guid categoryId,
        BusinessType businessType,
        CancellationToken cancellationToken)
    {
        // Without a service there is nothing to learn from, and the already saved categorization
        // stands.
        if (_aiCategorizationService == null)
        {
            return; // AI service not available
        }

        // Because the catch takes every Exception, an OperationCanceledException raised during
        // learning is also logged as a warning and not rethrown.
        try
        {
            // Learning receives the raw Guids and the business type from the command, not values
            // read back from the saved transaction.
            await _aiCategorizationService.LearnFromCorrectionAsync(
                transactionId,
                categoryId,
                businessType,
                cancellationToken);

            // A successful lesson is logged at Debug level only, while failures are logged as
            // warnings with the exception attached.
            _logger.LogDebug(
                "Learned from categorization: Transaction {TransactionId} -> Category {CategoryId}",
                transactionId, categoryId);
        }
        catch (Exception ex)
        {
            // Don't fail the main operation if learning fails
            _logger.LogWarning(ex,
                "Failed to learn from categorization for transaction {TransactionId}",
                transactionId);
        }
    }
}
