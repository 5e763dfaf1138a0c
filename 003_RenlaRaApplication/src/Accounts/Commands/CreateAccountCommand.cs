/*
 * Turns a create-account DTO into a new Account entity. The currency code is resolved through
 * Currency.FromCodeOrThrow, and the opening balance becomes Money in that currency. Optional
 * fields and toggles are applied only when the DTO sets them. The entity is then added and saved,
 * and its Guid is returned.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using MediatR;

namespace RenlaRa.Application.Accounts.Commands;

public record CreateAccountCommand(CreateAccountDto Account) : ICommand<Guid>;

public class CreateAccountCommandHandler : IRequestHandler<CreateAccountCommand, Guid>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateAccountCommandHandler(IAccountRepository accountRepository, IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateAccountCommand request, CancellationToken cancellationToken)
    {
        var dto = request.Account;
        
        // Convert currency code to Currency object
        var currency = Currency.FromCodeOrThrow(dto.CurrencyCode);
        
        // Create Money object for opening balance
        var openingBalance = new Money(dto.OpeningBalance, currency);
        
        var type = dto.Type;
        var financialClass = dto.FinancialClass;
        
        // Create domain entity - AccountId.New() generates a new ID
        var account = new Account(
            RenlaRa.Domain.Accounts.AccountId.New(),
            dto.Name,
            type,
            financialClass,
            openingBalance,
            dto.OpeningDate);

        // Usage type is set after construction with a null business id, so this handler never
        // links a new account to a business.
        account.SetUsageType(dto.UsageType, (BusinessId?)null);
        
        // Set optional properties if provided
        if (!string.IsNullOrWhiteSpace(dto.InstitutionName))
            account.UpdateInstitution(Institution.Create(dto.InstitutionName));
        
        // Blank or whitespace-only JSON is skipped, leaving the entity's type-specific data unset.
        if (!string.IsNullOrWhiteSpace(dto.TypeSpecificDataJson))
            account.SetTypeSpecificDataJson(dto.TypeSpecificDataJson);
        
        // Apply toggles after creation
        if (!dto.IncludeInNetWorth)
            account.ExcludeFromNetWorth();
        
        if (!string.IsNullOrWhiteSpace(dto.Notes))
            account.SetNotes(dto.Notes);
        
        // Only true is forwarded; false leaves the entity's default unchanged.
        if (dto.NegateStatementAmounts)
            account.SetNegateStatementAmounts(true);

        await _accountRepository.AddAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The id comes from AccountId.New() at construction, not from the store, so it is known
        // before saving.
        return account.Id.Value;
    }
}
