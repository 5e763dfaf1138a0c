/*
 * Deletes a security only when no holding still refers to it. The security is loaded by id, and
 * the holding repository is asked for all holdings of that security. The delete is committed
 * through the unit of work only if that list is empty.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.DeleteSecurity;

/// <summary>
/// Handler for deleting a security.
/// </summary>
public class DeleteSecurityCommandHandler : IRequestHandler<DeleteSecurityCommand, bool>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IHoldingRepository _holdingRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteSecurityCommandHandler(
        ISecurityRepository securityRepository,
        IHoldingRepository holdingRepository,
        IUnitOfWork unitOfWork)
    {
        _securityRepository = securityRepository;
        _holdingRepository = holdingRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(
        DeleteSecurityCommand request,
        CancellationToken cancellationToken)
    {
        var securityId = new SecurityId(request.SecurityId);

        // A missing security throws NotFoundException, and the conflict check below also throws,
        // so every failure is an exception and the result is only ever true.
        var security = await _securityRepository.GetByIdAsync(securityId, cancellationToken)
            ?? throw new NotFoundException("Security", request.SecurityId);

        // Check if security has any holdings
        var holdings = await _holdingRepository.GetBySecurityAsync(securityId, cancellationToken);
        // Example: two holdings give a ConflictException naming the symbol and "2 holding(s)", and
        // nothing is deleted.
        if (holdings.Count > 0)
        {
            throw new ConflictException(
                $"Cannot delete security '{security.Symbol}' because it has {holdings.Count} holding(s). Remove the holdings first.");
        }

        await _securityRepository.DeleteAsync(security, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
