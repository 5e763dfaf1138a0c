using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Service for detecting transfer patterns in transaction payee names.
/// </summary>
public interface ITransferDetectionService
{
    /// <summary>
    /// Detects if a payee string looks like a transfer between accounts.
    /// </summary>
    TransferDetectionResult DetectTransfer(
        string payeeText,
        IEnumerable<Account> accounts,
        AccountId currentAccountId);
}
