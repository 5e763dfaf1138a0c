/*
 * Updates a stored property valuation and, when it is the account's latest valuation, copies its
 * value and date onto the account's real-estate data. The handler loads the valuation and rejects
 * it as not found if it is missing or belongs to another account. It then rewrites the valuation's
 * fields and checks which valuation is the newest for that account. One SaveChangesAsync call at
 * the end commits both repository changes, and the valuation's id is returned.
 */
using FluentValidation;
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Commands.UpdatePropertyValuation;

/// <summary>
/// Command to update an existing persisted property valuation snapshot.
/// </summary>
public record UpdatePropertyValuationCommand(
    Guid             ValuationId,
    Guid             AccountId,
    DateOnly         ValuationDate,
    decimal          Value,
    ValuationMethod  Method,
    string?          Notes   ) : ICommand<Guid>;

/// <summary>
/// Handles <see cref="UpdatePropertyValuationCommand"/>: looks up the valuation,
/// updates it, persists it, and synchronizes the account's current estimated value if needed.
/// </summary>
public class UpdatePropertyValuationCommandHandler : IRequestHandler<UpdatePropertyValuationCommand, Guid>
{
    private readonly IPropertyValuationRepository _repository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdatePropertyValuationCommandHandler(
        IPropertyValuationRepository repository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(UpdatePropertyValuationCommand request, CancellationToken ct)
    {
        var valuation = await _repository.GetByIdAsync(PropertyValuationId.From(request.ValuationId), ct)
            ?? throw new NotFoundException(nameof(PropertyValuation), request.ValuationId);

        // A valuation that belongs to another account is treated as missing.
        if (valuation.AccountId.Value != request.AccountId)
            throw new NotFoundException(nameof(PropertyValuation), request.ValuationId);

        // The single source records the method name and the value the caller entered, stamped with
        // the current UTC time.
        var source = new ValuationSource
        {
            SourceName = request.Method.ToString(),
            EstimatedValue = request.Value,
            RetrievedAt = DateTime.UtcNow
        };

        // Confidence is always set to Low whatever the input, and the source built above is passed
        // as the only one.
        valuation.Update(
            request.ValuationDate,
            Money.USD(request.Value),
            request.Method,
            ValuationConfidence.Low,
            new[] { source },
            request.Notes);

        // The account is synced only when this valuation is its latest one, so editing an older
        // valuation leaves the account's estimate alone.
        var latest = await _repository.GetLatestByAccountAsync(valuation.AccountId, ct);
        if (latest != null && latest.Id == valuation.Id)
        {
            var account = await _accountRepository.GetByIdAsync(valuation.AccountId, ct);
            if (account != null)
            {
                // Accounts without real-estate data are skipped. The with expression copies the
                // existing data and overrides only the value and the appraisal date.
                var details = account.GetTypeSpecificData<RealEstateData>();
                if (details != null)
                {
                    account.SetTypeSpecificData(details with
                    {
                        EstimatedValue = request.Value,
                        LastAppraisalDate = request.ValuationDate
                    });
                    await _accountRepository.UpdateAsync(account, ct);
                }
            }
        }

        // This runs last, so the valuation update and any account update are saved in the same
        // call.
        await _unitOfWork.SaveChangesAsync(ct);

        return valuation.Id.Value;
    }
}
