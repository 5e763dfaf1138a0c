/*
 * Applies a full update to an account from a DTO. Name, display order, notes, institution,
 * net-worth inclusion, statement negation and type-specific data are all overwritten on every
 * call, whether or not they changed. The account is loaded by Guid and NotFoundException is thrown
 * if it is missing. UpdateAsync and then SaveChangesAsync persist the result.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Commands;

public class UpdateAccountCommandHandler : IRequestHandler<UpdateAccountCommand>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateAccountCommandHandler(IAccountRepository accountRepository, IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateAccountCommand request, CancellationToken cancellationToken)
    {
        var accountId = new AccountId(request.Id);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);

        if (account == null)
        {
            throw NotFoundException.For<Account>(request.Id);
        }

        var dto = request.Account;

        // Update name
        account.Rename(dto.Name);

        // Update display order
        account.SetDisplayOrder(dto.DisplayOrder);

        // Update notes
        account.SetNotes(dto.Notes);

        // Update institution
        if (!string.IsNullOrWhiteSpace(dto.InstitutionName))
        {
            // Institution.Create builds the institution from the name alone; a blank or whitespace
            // name takes the else branch and clears it.
            var institution = Institution.Create(dto.InstitutionName);
            account.UpdateInstitution(institution);
        }
        else
        {
            account.UpdateInstitution(null);
        }

        // Update net worth inclusion
        if (dto.IncludeInNetWorth)
        {
            // IncludeInNetWorth is a plain bool here, so exactly one of the two net-worth methods
            // runs on every call.
            account.IncludeInNetWorthCalculation();
        }
        else
        {
            account.ExcludeFromNetWorth();
        }

        // Update statement negation setting
        account.SetNegateStatementAmounts(dto.NegateStatementAmounts);

        // Update type-specific data
        account.SetTypeSpecificDataJson(dto.TypeSpecificDataJson);

        await _accountRepository.UpdateAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
