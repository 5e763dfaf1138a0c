/*
 * Applies an edit to an existing security. It loads the security by id, overwrites its name,
 * exchange, decimal places, CUSIP and notes, and switches its active state to match the request. A
 * new USD price is applied only when the request's price differs from the stored one. Edits are
 * saved before a price change triggers recalculation of all balances.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.UpdateSecurity;

public record UpdateSecurityCommand : IRequest<bool>
{
    public Guid SecurityId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Exchange { get; init; }
    public int DecimalPlaces { get; init; }
    public string? Cusip { get; init; }
    public string? Notes { get; init; }
    public bool IsActive { get; init; }
    public decimal? LastPrice { get; init; }
}

public class UpdateSecurityCommandHandler : IRequestHandler<UpdateSecurityCommand, bool>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateSecurityCommandHandler(
        ISecurityRepository securityRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _securityRepository = securityRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(UpdateSecurityCommand request, CancellationToken cancellationToken)
    {
        var securityId = new SecurityId(request.SecurityId);
        var security = await _securityRepository.GetByIdAsync(securityId, cancellationToken);

        if (security == null)
        {
            // An unknown id stops the handler here, before any field is changed or saved.
            throw new NotFoundException("Security", request.SecurityId);
        }

        security.UpdateName(request.Name);
        security.SetExchange(request.Exchange);
        security.SetDecimalPlaces(request.DecimalPlaces);
        security.SetCusip(request.Cusip);
        security.UpdateNotes(request.Notes);

        // Reactivate or Deactivate is called only when the requested state differs from the
        // current one.
        if (request.IsActive && !security.IsActive)
        {
            security.Reactivate();
        }
        else if (!request.IsActive && security.IsActive)
        {
            security.Deactivate();
        }

        bool priceUpdated = false;
        // A null LastPrice leaves the price alone. Sending 12.50 when 12.50 is stored skips the
        // update and the recalculation, but a security with no price accepts any value.
        if (request.LastPrice.HasValue && request.LastPrice != security.LastPrice?.Amount)
        {
            // The price is always wrapped as USD.
            security.UpdatePrice(Money.USD(request.LastPrice.Value), DateTime.UtcNow, true);
            priceUpdated = true;
        }
        // Saving happens before recalculation, and a failed save throws before any balances are
        // recalculated.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        if (priceUpdated)
        {
            await _investmentBalanceService.RecalculateAllBalancesAsync(cancellationToken);
        }

        return true;
    }
}
