/*
 * Fetches an automated valuation for a real-estate account's address from the valuation service.
 * It stores the result as an AIEstimate record dated today in UTC and overwrites the account's
 * estimate and appraisal date with it. Guid.Empty is returned, with nothing stored, when the
 * account has no address or the service reports failure or a non-positive consensus value. An
 * unknown account throws NotFoundException. The valuation add and the account update both come
 * before the single SaveChangesAsync call.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RealEstate.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Commands.RefreshPropertyValuation;

public class RefreshPropertyValuationCommandHandler : IRequestHandler<RefreshPropertyValuationCommand, Guid>
{
    private readonly IPropertyValuationRepository _repository;
    private readonly IAccountRepository _accountRepository;
    private readonly IPropertyValuationService _valuationService;
    private readonly IUnitOfWork _unitOfWork;

    public RefreshPropertyValuationCommandHandler(
        IPropertyValuationRepository repository,
        IAccountRepository accountRepository,
        IPropertyValuationService valuationService,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _accountRepository = accountRepository;
        _valuationService = valuationService;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(RefreshPropertyValuationCommand request, CancellationToken ct)
    {
        // 1. Fetch Account and its RealEstateData
        var account = await _accountRepository.GetByIdAsync(AccountId.From(request.AccountId), ct)
            ?? throw new NotFoundException(nameof(Account), request.AccountId);

        var realEstateData = account.GetTypeSpecificData<RealEstateData>();
        if (realEstateData is null || string.IsNullOrWhiteSpace(realEstateData.Address))
        {
            // No address on this account — refresh has nothing to look up
            return Guid.Empty;
        }

        // 2. Get valuation from the external service
        var result = await _valuationService.GetValuationAsync(
            realEstateData.Address,
            realEstateData.City ?? string.Empty,
            realEstateData.State ?? string.Empty,
            realEstateData.Zip ?? string.Empty,
            realEstateData.PurchasePrice,
            ct);

        if (!result.Success || result.ConsensusValue <= 0)
            return Guid.Empty;

        // 3. Store the valuation record
        var confidence = Enum.TryParse<ValuationConfidence>(result.Confidence, out var conf)
            ? conf
            : ValuationConfidence.Low;

        // Sources whose RetrievedAt is the default DateTime are stamped with the current UTC time.
        var sources = result.Sources.Select(s => new ValuationSource
        {
            SourceName = s.SourceName,
            EstimatedValue = s.EstimatedValue,
            RetrievedAt = s.RetrievedAt == default ? DateTime.UtcNow : s.RetrievedAt,
        }).ToList();

        var valuation = PropertyValuation.Create(
            PropertyValuationId.New(),
            account.Id,
            DateOnly.FromDateTime(DateTime.UtcNow),
            Money.USD(result.ConsensusValue),
            ValuationMethod.AIEstimate,
            confidence,
            sources,
            notes: null);

        await _repository.AddAsync(valuation, ct);

        // 4. Update RealEstateData on the account
        account.SetTypeSpecificData(realEstateData with
        {
            EstimatedValue = result.ConsensusValue,
            LastAppraisalDate = DateOnly.FromDateTime(DateTime.UtcNow),
        });

        await _accountRepository.UpdateAsync(account, ct);

        // 5. Save
        await _unitOfWork.SaveChangesAsync(ct);

        return valuation.Id.Value;
    }
}
