/*
 * Builds a new account from a CreateAccountRequest and stores it. The handler converts the amount
 * and currency code into Money, fills in defaults and creates the account through Account.Create.
 * It then applies each optional setting only when the request supplies it, adds the account to the
 * repository and saves before returning the new id.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Accounts.Commands.CreateAccount;

/// <summary>
/// Handler for the CreateAccountCommand.
/// </summary>
public class CreateAccountCommandHandler : IRequestHandler<CreateAccountCommand, Guid>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateAccountCommandHandler(
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateAccountCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        var openingBalance = Money.FromCode(request.OpeningBalance, request.CurrencyCode);
        // A missing opening date falls back to today's local date, taken from DateTime.Today.
        var openingDate = request.OpeningDate ?? DateOnly.FromDateTime(DateTime.Today);

        Institution? institution = null;
        // An empty or whitespace-only institution name leaves the account without an institution.
        if (!string.IsNullOrWhiteSpace(request.InstitutionName))
        {
            institution = new Institution(request.InstitutionName);
        }

        var account = Account.Create(
            request.Name,
            request.Type,
            openingBalance,
            openingDate,
            institution);

        // Set optional properties
        if (!string.IsNullOrWhiteSpace(request.AccountNumber))
        {
            account.SetAccountNumber(new AccountNumber(request.AccountNumber));
        }

        // Personal leads to no SetUsageType call, so only other usage types are set explicitly.
        if (request.UsageType != UsageType.Personal)
        {
            account.SetUsageType(request.UsageType);
        }

        if (!string.IsNullOrWhiteSpace(request.TypeSpecificDataJson))
        {
            account.SetTypeSpecificDataJson(request.TypeSpecificDataJson);
        }

        if (!string.IsNullOrWhiteSpace(request.AccountUrl))
        {
            account.SetAccountUrl(request.AccountUrl);
        }

        // The encrypted user name and password are stored as received; this handler encrypts
        // nothing itself.
        if (!string.IsNullOrWhiteSpace(request.UserNameEncrypted))
        {
            account.SetUserNameEncrypted(request.UserNameEncrypted);
        }

        if (!string.IsNullOrWhiteSpace(request.PasswordEncrypted))
        {
            account.SetPasswordEncrypted(request.PasswordEncrypted);
        }

        if (request.Type.IsInvestmentAccount())
        {
            // Investment accounts are hidden from the Banking Center Screen.
            account.HideFromBankingCenter();
        }

        await _accountRepository.AddAsync(account, cancellationToken);
        // The account is staged with AddAsync and then committed by SaveChangesAsync.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return account.Id.Value;
    }
}
