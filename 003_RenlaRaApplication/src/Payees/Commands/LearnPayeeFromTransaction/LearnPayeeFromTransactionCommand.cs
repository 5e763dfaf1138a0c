using MediatR;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.LearnPayeeFromTransaction;

/// <summary>
/// Command to learn/create a payee from an imported transaction.
/// Creates or updates a PayeeMaster, saves the pattern, and optionally applies the
/// payee and default category to similar existing transactions.
/// </summary>
/// <param name="DisplayName">The friendly display name for the payee</param>
/// <param name="OriginalPattern">The original payee string from the import</param>
/// <param name="DefaultCategoryId">Optional default category to apply</param>
/// <param name="DefaultBusinessType">Default business type</param>
/// <param name="ApplyToExisting">Whether to update similar existing transactions</param>
/// <param name="SourceTransactionId">The transaction being learned from</param>
public record LearnPayeeFromTransactionCommand(
    string DisplayName,
    string OriginalPattern,
    Guid? DefaultCategoryId = null,
    BusinessType DefaultBusinessType = BusinessType.Personal,
    bool ApplyToExisting = false,
    Guid? SourceTransactionId = null
) : Common.ICommand<LearnPayeeResult>;

/// <summary>
/// Result of learning a payee from a transaction.
/// </summary>
/// <param name="PayeeMasterId">The created or updated PayeeMaster ID</param>
/// <param name="WasCreated">Whether a new PayeeMaster was created (vs existing)</param>
/// <param name="UpdatedTransactionCount">Number of existing transactions updated (if ApplyToExisting was true)</param>
public record LearnPayeeResult(
    Guid PayeeMasterId,
    bool WasCreated,
    int UpdatedTransactionCount
);
