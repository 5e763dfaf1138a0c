/*
 * Creates a holding for one security in one investment account and returns its identifier. The
 * handler first loads the account and then the security, and stops with a not-found error if
 * either is missing. It then rejects the request if the account already holds that security.
 * Otherwise it builds the holding with a USD cost basis, stores it and commits the unit of work.
 * Only after that commit does it ask the balance service to recalculate and save the account
 * balance.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.CreateHolding;

/// <summary>
/// Command to create a new holding in an investment account.
/// </summary>
public record CreateHoldingCommand : IRequest<Guid>
{
    /// <summary>
    /// Investment account ID.
    /// </summary>
    public Guid AccountId { get; init; }

    /// <summary>
    /// Security ID.
    /// </summary>
    public Guid SecurityId { get; init; }

    /// <summary>
    /// Initial number of shares.
    /// </summary>
    public decimal Shares { get; init; }

    /// <summary>
    /// Cost basis (USD).
    /// </summary>
    public decimal CostBasis { get; init; }

    /// <summary>
    /// Date of acquisition.
    /// </summary>
    public DateTime? PurchaseDate { get; init; }
}

/// <summary>
/// Handler for CreateHoldingCommand.
/// </summary>
public class CreateHoldingCommandHandler : IRequestHandler<CreateHoldingCommand, Guid>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly ISecurityRepository _securityRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional: every log call below uses the null-conditional operator, so the handler runs the
    /// same way when the constructor's default of null is used.
    /// </summary>
    private readonly ILogger<CreateHoldingCommandHandler>? _logger;

    public CreateHoldingCommandHandler(
        IHoldingRepository holdingRepository,
        ISecurityRepository securityRepository,
        IAccountRepository accountRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork,
        ILogger<CreateHoldingCommandHandler>? logger = null)
    {
        _holdingRepository = holdingRepository;
        _securityRepository = securityRepository;
        _accountRepository = accountRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid> Handle(CreateHoldingCommand request, CancellationToken cancellationToken)
    {
        // The raw Guid from the request is wrapped in the domain identifier type that the
        // repositories and Holding.Create take.
        var accountId = AccountId.From(request.AccountId);

        // Verify account exists
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        if (account == null)
        {
            throw new NotFoundException(nameof(Account), request.AccountId);
        }

        // Verify security exists
        var securityId = new SecurityId(request.SecurityId);
        var security = await _securityRepository.GetByIdAsync(securityId, cancellationToken);
        if (security == null)
        {
            throw new NotFoundException(nameof(Security), request.SecurityId);
        }

        // Account name and symbol can be logged here only because both lookups above have already
        // succeeded.
        _logger?.LogDebug("[CreateHolding] Checking for existing holding: AccountId={AccountId}, AccountName={AccountName}, SecurityId={SecurityId}, Symbol={Symbol}",
            accountId.Value, account.Name, securityId.Value, security.Symbol);

        // Check if holding already exists for this account/security combination
        var existingHolding = await _holdingRepository.GetByAccountAndSecurityAsync(accountId, securityId, cancellationToken);

        _logger?.LogDebug("[CreateHolding] Existing holding found: {Found}, HoldingId={HoldingId}",
            existingHolding != null, existingHolding?.Id.Value);

        // Only one holding per account and security pair is allowed. A second request for the same
        // pair fails here without merging shares or storing anything.
        if (existingHolding != null)
        {
            _logger?.LogWarning("[CreateHolding] Duplicate holding detected: AccountId={AccountId}, SecurityId={SecurityId}, ExistingHoldingAccountId={ExistingAccountId}",
                accountId.Value, securityId.Value, existingHolding.AccountId.Value);

            // The message names the security, the account and the existing share count, and points
            // the caller to editing the existing holding.
            throw new ValidationException("Holding",
                $"A holding for {security.Symbol} ({security.Name}) already exists in account '{account.Name}'. " +
                $"Existing holding has {existingHolding.Shares} shares. Use edit to modify it instead of creating a new one.");
        }

        // The requested amount is always treated as USD, whatever the account or security.
        var costBasis = Money.USD(request.CostBasis);

        var holding = Holding.Create(accountId, securityId, request.Shares, costBasis, request.PurchaseDate);

        await _holdingRepository.AddAsync(holding, cancellationToken);
        // The commit happens before the balance recalculation. If the recalculation throws, the
        // new holding is already saved and the exception reaches the caller.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Recalculate and update account balance
        await _investmentBalanceService.RecalculateAndSaveBalanceAsync(accountId, cancellationToken);

        // The caller receives the plain Guid rather than the domain identifier.
        return holding.Id.Value;
    }
}
