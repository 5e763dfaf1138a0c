/*
 * Adds or refreshes provider accounts on one broker connection, matching each input to the
 * connection's linked accounts by external account ID. A match is updated in place: it is linked
 * when an internal ID is given, its balances are overwritten and it is enabled or disabled. Other
 * inputs become new accounts attached to the connection. Everything is saved once after the loop,
 * and the result counts only the new accounts.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.AddLinkedBrokerAccounts;

/// <summary>
/// Handler for adding new linked broker accounts to an existing connection.
/// </summary>
public class AddLinkedBrokerAccountsCommandHandler
    : IRequestHandler<AddLinkedBrokerAccountsCommand, int>
{
    private readonly IBrokerConnectionRepository _connectionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AddLinkedBrokerAccountsCommandHandler(
        IBrokerConnectionRepository connectionRepository,
        IUnitOfWork unitOfWork)
    {
        _connectionRepository = connectionRepository;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<int> Handle(AddLinkedBrokerAccountsCommand request, CancellationToken cancellationToken)
    {
        var connectionId = BrokerConnectionId.From(request.ConnectionId);
        
        // The loop searches connection.LinkedAccounts, so those accounts are loaded together with
        // the connection.
        var connection = await _connectionRepository.GetWithLinkedAccountsAsync(connectionId, cancellationToken);
        
        if (connection is null)
        {
            throw new NotFoundException(nameof(BrokerConnection), request.ConnectionId);
        }

        var addedCount = 0;

        foreach (var input in request.Accounts)
        {
            // Example: inputs A (already stored) and B (new) give one update, one creation and a
            // return value of 1.
            var existingAccount = connection.LinkedAccounts.FirstOrDefault(a => a.ExternalAccountId == input.ExternalAccountId);

            if (existingAccount is not null)
            {
                // Re-link or Update: Ensure the account is linked and balances are updated
                if (input.InternalAccountId.HasValue)
                {
                    existingAccount.LinkToAccount(AccountId.From(input.InternalAccountId.Value));
                }
                
                existingAccount.UpdateBalances(input.TotalValue, input.CashBalance);
                
                if (input.IsEnabled)
                {
                    existingAccount.Enable();
                }
                else
                {
                    existingAccount.Disable();
                }

                continue;
            }
            
            var account = LinkedBrokerAccount.CreateFromSnapTrade(
                connectionId,
                input.ExternalAccountId,
                input.Name,
                input.AccountType,
                input.Mask,
                input.CurrencyCode,
                input.TotalValue,
                input.CashBalance);

            if (input.InternalAccountId.HasValue)
            {
                account.LinkToAccount(AccountId.From(input.InternalAccountId.Value));
            }

            // Unlike the update path, a new account gets no Enable call. It keeps the state
            // CreateFromSnapTrade gives it unless the input asks to disable it.
            if (!input.IsEnabled)
            {
                account.Disable();
            }

            connection.AddLinkedAccount(account);
            addedCount++;
        }

        // Updates and additions are persisted together through one repository update and one
        // SaveChangesAsync call after all inputs are processed.
        await _connectionRepository.UpdateAsync(connection, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return addedCount;
    }
}
