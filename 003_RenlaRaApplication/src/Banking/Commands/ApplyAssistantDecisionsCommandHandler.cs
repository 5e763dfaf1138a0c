using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Applies user decisions from the Interactive Reconciliation Assistant.
/// </summary>
public partial class ApplyAssistantDecisionsCommandHandler : IRequestHandler<ApplyAssistantDecisionsCommand, ApplyDecisionsResult>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ApplyAssistantDecisionsCommandHandler> _logger;

    public ApplyAssistantDecisionsCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IPayeeMasterRepository payeeMasterRepository,
        IUnitOfWork unitOfWork,
        ILogger<ApplyAssistantDecisionsCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _payeeMasterRepository = payeeMasterRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// Saves bank wording as a pattern on the payee found by normalized name, or on a new payee.
    /// Returns false when AddPattern yields null or when anything throws. The caller learns of the
    /// failure only through the result and a warning log.
    /// </summary>
    private async Task<bool> SavePayeePatternAsync(
        string payeeName,
        string bankPattern,
        Guid categoryId,
        CancellationToken ct)
    {
        try
        {
            // The lookup uses the normalized name, so names that normalize alike share one
            // PayeeMaster record.
            var normalizedName = PayeeMaster.NormalizeName(payeeName);

            // Try to find existing PayeeMaster by normalized name
            var existing = await _payeeMasterRepository.GetByNormalizedNameAsync(normalizedName, ct);

            // An existing payee keeps its default category when one is already set. The given
            // category is applied only when none is set.
            if (existing is not null)
            {
                // Update existing PayeeMaster with new pattern
                var updatedPattern = existing.AddPattern(bankPattern, savedFromLearning: false);

                // Update default category if not already set
                if (!existing.HasDefaultCategory)
                {
                    existing.SetDefaultCategory(new CategoryId(categoryId));
                }

                // MarkAsUserEdited is called on both paths, so an update and a new record end up
                // in the same state.
                existing.MarkAsUserEdited();
                _logger.LogDebug("Added pattern '{Pattern}' to existing PayeeMaster '{PayeeName}'", bankPattern, payeeName);
                // A null result from AddPattern counts as nothing saved.
                return updatedPattern is not null;
            }

            // Create new PayeeMaster with the pattern
            var newPayeeMaster = PayeeMaster.CreateFromImport(
                payeeName,
                bankPattern,
                new CategoryId(categoryId));
            newPayeeMaster.MarkAsUserEdited();

            // The new payee is only added to the repository here. It is persisted when the caller
            // saves through the unit of work.
            await _payeeMasterRepository.AddAsync(newPayeeMaster, ct);
            _logger.LogDebug("Created new PayeeMaster '{PayeeName}' with pattern '{Pattern}'", payeeName, bankPattern);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to save payee pattern: PayeeName={PayeeName}, Pattern={Pattern}",
                payeeName, bankPattern);
            return false;
        }
    }

    /// <summary>
    /// Maps a categorisation method name to a CategorySource. Exact names are checked first,
    /// without regard to case. Any name containing a known model word then maps to AI, so "gpt-4o"
    /// gives AI. Null, empty, "manual" and unknown names give Manual.
    /// </summary>
    private static CategorySource DetermineSourceFromMethod(string method)
    {
        if (string.IsNullOrEmpty(method)) return CategorySource.Manual;

        return method.ToLowerInvariant() switch
        {
            "manual" => CategorySource.Manual,
            "llm" => CategorySource.AI,
            "ollama" => CategorySource.AI,
            "xgboost" => CategorySource.AI,
            "history" or "recent" or "similar" => CategorySource.Recent,
            "rule" or "transfer" or "amazon" => CategorySource.Rule,
            _ when method.Contains("llm", StringComparison.OrdinalIgnoreCase) => CategorySource.AI,
            _ when method.Contains("ollama", StringComparison.OrdinalIgnoreCase) => CategorySource.AI,
            _ when method.Contains("claude", StringComparison.OrdinalIgnoreCase) => CategorySource.AI,
            _ when method.Contains("gemini", StringComparison.OrdinalIgnoreCase) => CategorySource.AI,
            _ when method.Contains("openai", StringComparison.OrdinalIgnoreCase) => CategorySource.AI,
            _ when method.Contains("gpt", StringComparison.OrdinalIgnoreCase) => CategorySource.AI,
            _ when method.Contains("xgboost", StringComparison.OrdinalIgnoreCase) => CategorySource.AI,
            _ => CategorySource.Manual
        };
    }
}
