/*
 * Removes every stored price history record for one security and reports how many were removed.
 * The security is looked up first. If it is found, the price history repository prunes all entries
 * dated up to DateTime.MaxValue, and the unit of work commits only when something was removed.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.DeletePriceHistory;

/// <summary>
/// Handler for deleting all price history for a security.
/// </summary>
public class DeletePriceHistoryCommandHandler : IRequestHandler<DeletePriceHistoryCommand, int>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IPriceHistoryRepository _priceHistoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<DeletePriceHistoryCommandHandler> _logger;

    public DeletePriceHistoryCommandHandler(
        ISecurityRepository securityRepository,
        IPriceHistoryRepository priceHistoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<DeletePriceHistoryCommandHandler> logger)
    {
        _securityRepository = securityRepository;
        _priceHistoryRepository = priceHistoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<int> Handle(
        DeletePriceHistoryCommand request,
        CancellationToken cancellationToken)
    {
        // Verify security exists
        var security = await _securityRepository.GetByIdAsync(request.SecurityId, cancellationToken);

        // An unknown security is logged and yields 0 instead of an exception, so callers cannot
        // tell it apart from a security that has no history.
        if (security is null)
        {
            _logger.LogWarning("Cannot delete price history: security {SecurityId} not found", request.SecurityId.Value);
            return 0;
        }

        // Delete all price history for this security
        var deletedCount = await _priceHistoryRepository.PruneHistoryAsync(
            request.SecurityId,
            DateTime.MaxValue, // Delete everything up to max date
            cancellationToken);

        // With nothing pruned there is nothing to commit, so the save is skipped.
        if (deletedCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        // This is logged even when the count is 0.
        _logger.LogInformation(
            "Deleted {Count} price history record(s) for {Symbol}",
            deletedCount,
            security.Symbol);

        return deletedCount;
    }
}
