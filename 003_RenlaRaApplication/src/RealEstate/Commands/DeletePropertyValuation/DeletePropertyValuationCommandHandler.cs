/*
 * Deletes one property valuation, then recomputes the owning account's estimated value and
 * appraisal date from whichever valuation the repository now reports as latest. An unknown
 * valuation id throws NotFoundException; otherwise the handler returns true. The delete is saved
 * before the latest-valuation query runs. A second save follows only when the account exists and
 * carries real-estate data.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Commands.DeletePropertyValuation;

public class DeletePropertyValuationCommandHandler : IRequestHandler<DeletePropertyValuationCommand, bool>
{
    private readonly IPropertyValuationRepository _repository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeletePropertyValuationCommandHandler(
        IPropertyValuationRepository repository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(DeletePropertyValuationCommand request, CancellationToken ct)
    {
        var valuation = await _repository.GetByIdAsync(PropertyValuationId.From(request.ValuationId), ct)
            ?? throw new NotFoundException(nameof(PropertyValuation), request.ValuationId);

        var accountId = valuation.AccountId;

        await _repository.DeleteAsync(valuation, ct);
        await _unitOfWork.SaveChangesAsync(ct);

        // Refresh: update RealEstateData.EstimatedValue and LastAppraisalDate
        // from the remaining latest valuation (or zero if none remain)
        var newLatest = await _repository.GetLatestByAccountAsync(accountId, ct);
        // If the account is gone or has no real-estate data, the valuation stays deleted and the
        // account is left as is.
        var account = await _accountRepository.GetByIdAsync(accountId, ct);

        if (account is not null)
        {
            var realEstateData = account.GetTypeSpecificData<RealEstateData>();
            if (realEstateData is not null)
            {
                // With no remaining valuation, LastAppraisalDate becomes null alongside the zero
                // estimate.
                account.SetTypeSpecificData(realEstateData with
                {
                    EstimatedValue = newLatest?.ConsensusValue.Amount ?? 0m,
                    LastAppraisalDate = newLatest?.ValuationDate
                });
                await _accountRepository.UpdateAsync(account, ct);
                await _unitOfWork.SaveChangesAsync(ct);
            }
        }

        return true;
    }
}
