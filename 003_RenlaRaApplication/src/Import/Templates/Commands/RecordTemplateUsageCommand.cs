/*
 * Records one use of a template, with a flag saying whether that use succeeded. The handler loads
 * the template, passes the flag to RecordUsage, updates the template through the repository and
 * commits. An unknown id returns without recording or saving.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Commands;

/// <summary>
/// Command to record template usage.
/// </summary>
public record RecordTemplateUsageCommand(Guid TemplateId, bool Success) : ICommand;

/// <summary>
/// Handler for RecordTemplateUsageCommand.
/// </summary>
public class RecordTemplateUsageCommandHandler : IRequestHandler<RecordTemplateUsageCommand>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;

    public RecordTemplateUsageCommandHandler(
        IBankStatementTemplateRepository repository,
        Common.Interfaces.IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(RecordTemplateUsageCommand request, CancellationToken cancellationToken)
    {
        var template = await _repository.GetByIdAsync(BankStatementTemplateId.From(request.TemplateId), cancellationToken);
        // A missing template is skipped silently, so a usage report for a template that no longer
        // exists raises no error.
        if (template == null)
            return;

        template.RecordUsage(request.Success);
        await _repository.UpdateAsync(template, cancellationToken);

        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
