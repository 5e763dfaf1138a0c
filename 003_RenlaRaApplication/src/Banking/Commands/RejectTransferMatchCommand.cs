/*
 * Rejects a proposed transfer link by ID and reports the outcome as a result object rather than an
 * exception. The handler loads the link and refuses when it is missing or already confirmed.
 * Otherwise it calls Reject, saves through the unit of work and logs both linked transaction IDs.
 * Any exception along the way is logged and turned into a failed result carrying the exception
 * message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Rejects a proposed transfer match.
/// </summary>
public record RejectTransferMatchCommand(Guid TransferLinkId) : IRequest<RejectTransferResult>;

/// <summary>
/// The factory methods keep the two properties consistent: Ok leaves ErrorMessage null, while
/// Failed sets Success to false and stores the given text.
/// </summary>
public record RejectTransferResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }

    public static RejectTransferResult Ok() => new() { Success = true };
    public static RejectTransferResult Failed(string error) => new() { Success = false, ErrorMessage = error };
}

public class RejectTransferMatchCommandHandler : IRequestHandler<RejectTransferMatchCommand, RejectTransferResult>
{
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<RejectTransferMatchCommandHandler> _logger;

    public RejectTransferMatchCommandHandler(
        ITransferLinkRepository transferLinkRepository,
        IUnitOfWork unitOfWork,
        ILogger<RejectTransferMatchCommandHandler> logger)
    {
        _transferLinkRepository = transferLinkRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<RejectTransferResult> Handle(
        RejectTransferMatchCommand request,
        CancellationToken cancellationToken)
    {
        try
        {
            var linkId = new TransferLinkId(request.TransferLinkId);
            var link = await _transferLinkRepository.GetByIdAsync(linkId, cancellationToken);
            if (link == null)
            {
                return RejectTransferResult.Failed($"Transfer link {linkId.Value} not found");
            }

            // A confirmed link is refused here, so Reject runs only on unconfirmed proposals.
            if (link.IsConfirmed)
            {
                return RejectTransferResult.Failed("Cannot reject an already confirmed transfer");
            }

            link.Reject();
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "Transfer match rejected: {OutgoingId} <-> {IncomingId}",
                link.OutgoingTransactionId.Value, link.IncomingTransactionId.Value);

            return RejectTransferResult.Ok();
        }
        catch (Exception ex)
        {
            // Because every exception is caught, a cancellation or a repository failure also comes
            // back as a failed result with the exception text, not as a thrown error.
            _logger.LogError(ex, "Failed to reject transfer match: {Message}", ex.Message);
            return RejectTransferResult.Failed(ex.Message);
        }
    }
}
