/*
 * Loads one holding by its raw GUID and returns it as a DTO that carries its account's name, or
 * null when no holding has that ID.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Mappings;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetHoldingById;

public class GetHoldingByIdQueryHandler : IRequestHandler<GetHoldingByIdQuery, HoldingDto?>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly IAccountRepository _accountRepository;

    public GetHoldingByIdQueryHandler(
        IHoldingRepository holdingRepository,
        IAccountRepository accountRepository)
    {
        _holdingRepository = holdingRepository;
        _accountRepository = accountRepository;
    }

    public async Task<HoldingDto?> Handle(GetHoldingByIdQuery request, CancellationToken cancellationToken)
    {
        // The GUID is wrapped in the HoldingId value object that the repository lookup takes.
        var holdingId = new HoldingId(request.HoldingId);
        var holding = await _holdingRepository.GetByIdAsync(holdingId, cancellationToken);

        if (holding == null)
        {
            return null;
        }

        // A holding whose account cannot be found is still returned, with the account name shown
        // as "Unknown" instead of failing the query.
        var account = await _accountRepository.GetByIdAsync(holding.AccountId, cancellationToken);
        var accountName = account?.Name ?? "Unknown";

        return holding.ToDto(accountName);
    }
}
