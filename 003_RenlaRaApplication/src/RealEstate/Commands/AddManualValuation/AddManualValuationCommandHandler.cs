/*
 * Records a manually entered property valuation. When it is not older than the account's current
 * appraisal, it also copies the value and date into the account's real-estate data. The account is
 * loaded first, so an unknown id throws NotFoundException before anything is added. The valuation
 * and the account change are then passed to their repositories, and a single SaveChangesAsync
 * follows both.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Commands.AddManualValuation;

public class AddManualValuationCommandHandler : IRequestHandler<AddManualValuationCommand, Guid>
{
    private readonly IPropertyValuationRepository _repository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AddManualValuationCommandHandler(
        IPropertyValuationRepository repository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(AddManualValuationCommand request, CancellationToken ct)
    {
        var account = await _accountRepository.GetByIdAsync(AccountId.From(request.AccountId), ct)
            ?? throw new NotFoundException(nameof(Account), request.AccountId);

        // A manual entry is stored with one source named after the method enum, Low confidence and
        // a USD amount.
        var source = new ValuationSource
        {
            SourceName = request.Method.ToString(),
            EstimatedValue = request.Value,
            RetrievedAt = DateTime.UtcNow,
        };

        var valuation = PropertyValuation.Create(
            PropertyValuationId.New(),
            account.Id,
            request.ValuationDate,
            Money.USD(request.Value),
            request.Method,
            ValuationConfidence.Low,
            [source],
            request.Notes);

        await _repository.AddAsync(valuation, ct);

        // Update RealEstateData on the account
        var realEstateData = account.GetTypeSpecificData<RealEstateData>();
        // The account estimate is overwritten only when ValuationDate is not older than the
        // account's last appraisal date.
        if (realEstateData is not null)
        {
            // LastAppraisalDate is nullable: when it is null the lifted < yields false, so the
            // negation lets the first valuation set the estimate; an equal date also overwrites.
            if (!(request.ValuationDate < realEstateData.LastAppraisalDate))
            {
                account.SetTypeSpecificData(realEstateData with
                {
                    EstimatedValue = request.Value,
                    LastAppraisalDate = request.ValuationDate,
                });
            }
        }
        else
        {
            // An account without real-estate data gets a fresh record holding only the value and
            // date.
            account.SetTypeSpecificData(new RealEstateData
            {
                EstimatedValue = request.Value,
                LastAppraisalDate = request.ValuationDate,
            });
        }

        await _accountRepository.UpdateAsync(account, ct);
        await _unitOfWork.SaveChangesAsync(ct);

        return valuation.Id.Value;
    }
}
