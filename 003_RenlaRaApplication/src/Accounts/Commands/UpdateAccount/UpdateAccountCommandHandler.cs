/*
 * Applies a partial update to an account: every field of the request is optional, and only
 * supplied ones (non-null strings, or nullable values that have a value) change the account. The
 * account is loaded first, and a missing one throws NotFoundException before anything is touched.
 * Each supplied field then goes through its own domain method in a fixed order. The single
 * SaveChangesAsync call at the end is the only persistence step; the repository's UpdateAsync is
 * not called.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Accounts.Commands.UpdateAccount;

/// <summary>
/// Handler for updating an existing account.
/// </summary>
public class UpdateAccountCommandHandler : IRequestHandler<UpdateAccountCommand, Unit>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateAccountCommandHandler(
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(UpdateAccountCommand command, CancellationToken cancellationToken)
    {
        var account = await _accountRepository.GetByIdAsync(
            AccountId.From(command.Id),
            cancellationToken);

        if (account is null)
        {
            throw new NotFoundException("Account", command.Id);
        }

        var request = command.Request;

        // Update name if provided
        if (request.Name is not null)
        {
            // A blank name is not turned into null here; it goes to Rename as given.
            account.Rename(request.Name);
        }

        // Update account type if provided
        if (request.AccountType.HasValue)
        {
            account.ChangeType(request.AccountType.Value);
        }

        // Update institution if provided
        if (request.InstitutionName is not null)
        {
            // A blank or whitespace name clears the institution by passing null. Otherwise only
            // the name is filled in, and the other three Institution arguments are null.
            var institution = string.IsNullOrWhiteSpace(request.InstitutionName)
                ? null
                : new Institution(request.InstitutionName, null, null, null);

            account.UpdateInstitution(institution);
        }

        // Update display order if provided
        if (request.DisplayOrder.HasValue)
        {
            account.SetDisplayOrder(request.DisplayOrder.Value);
        }

        // Include/exclude from net worth if provided
        if (request.IncludeInNetWorth.HasValue)
        {
            // True and false map to two different domain methods, and a null value skips both.
            if (request.IncludeInNetWorth.Value)
            {
                account.IncludeInNetWorthCalculation();
            }
            else
            {
                account.ExcludeFromNetWorth();
            }
        }

        // Update notes if provided
        if (request.Notes is not null)
        {
            account.SetNotes(request.Notes);
        }

        // Set usage type if provided (switches between Personal and Business modes)
        if (request.UsageType.HasValue)
        {
            // The second argument of SetUsageType is always null here.
            account.SetUsageType(request.UsageType.Value, null);
        }

        // Update opening balance if provided
        if (request.OpeningBalance.HasValue)
        {
            // The new amount takes the account's existing currency, because the request supplies
            // only a number.
            var newOpeningBalance = new Money(request.OpeningBalance.Value, account.Currency);
            // Read before UpdateOpeningBalance runs, so the delta below compares against the
            // amount in place before this update.
            var previousOpeningBalance = account.OpeningBalance.Amount;

            account.UpdateOpeningBalance(newOpeningBalance);

            // Adjust current balance by delta to preserve transactions
            var balanceDelta = newOpeningBalance.Amount - previousOpeningBalance;
            // For example, an opening balance changed from 100 to 150 gives a delta of 50, so a
            // current balance of 400 becomes 450. An unchanged opening balance skips the balance
            // update.
            if (balanceDelta != 0)
            {
                account.UpdateBalance(new Money(account.CurrentBalance.Amount + balanceDelta, account.Currency));
            }
        }

        // Update opening date if provided
        if (request.OpeningDate.HasValue)
        {
            account.UpdateOpeningDate(request.OpeningDate.Value);
        }

        // Update account number if provided
        if (request.AccountNumber is not null)
        {
            // Whitespace clears the account number with null; any other string is wrapped in
            // AccountNumber.
            var accountNumber = string.IsNullOrWhiteSpace(request.AccountNumber)
                ? null
                : new AccountNumber(request.AccountNumber);
            account.SetAccountNumber(accountNumber);
        }

        // Update statement amount negation if provided
        if (request.NegateStatementAmounts.HasValue)
        {
            account.SetNegateStatementAmounts(request.NegateStatementAmounts.Value);
        }

        // Update type-specific data JSON if provided
        if (request.TypeSpecificDataJson is not null)
        {
            account.SetTypeSpecificDataJson(request.TypeSpecificDataJson);
        }

        // Update online banking details if provided
        if (request.AccountUrl is not null)
        {
            // For the URL and both encrypted credentials, null leaves the value alone, while an
            // empty or whitespace string clears it to null.
            account.SetAccountUrl(string.IsNullOrWhiteSpace(request.AccountUrl) ? null : request.AccountUrl);
        }

        if (request.UserNameEncrypted is not null)
        {
            account.SetUserNameEncrypted(string.IsNullOrWhiteSpace(request.UserNameEncrypted) ? null : request.UserNameEncrypted);
        }

        if (request.PasswordEncrypted is not null)
        {
            account.SetPasswordEncrypted(string.IsNullOrWhiteSpace(request.PasswordEncrypted) ? null : request.PasswordEncrypted);
        }

        // If any domain method above throws, this call is never reached.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
