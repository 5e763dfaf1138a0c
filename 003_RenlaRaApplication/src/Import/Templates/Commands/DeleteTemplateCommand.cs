/*
 * Deletes a template by id. The handler loads it through the repository, removes it and commits
 * through the unit of work. An unknown id is treated as already deleted and returns quietly
 * without saving, so repeating the same delete raises no error.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Commands;

/// <summary>
/// Command to delete a bank statement template.
/// </summary>
public record DeleteTemplateCommand(Guid TemplateId) : ICommand;

/// <summary>
/// Handler for DeleteTemplateCommand.
/// </summary>
public class DeleteTemplateCommandHandler : IRequestHandler<DeleteTemplateCommand>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;

    public DeleteTemplateCommandHandler(
        IBankStatementTemplateRepository repository,
        Common.Interfaces.IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteTemplateCommand request, CancellationToken cancellationToken)
    {
        var template = await _repository.GetByIdAsync(BankStatementTemplateId.From(request.TemplateId), cancellationToken);
        // No exception on a missing template, unlike the publish handler, which throws
        // NotFoundException.
        if (template == null)
            return;

        await _repository.DeleteAsync(template, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
