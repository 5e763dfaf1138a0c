/*
 * Loads a bank statement template by its Guid and moves it to approved through the domain object.
 * It then passes the template to the repository and saves through the unit of work. A missing
 * template raises a not-found error before any change is made.
 */
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Import;
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Import.Templates.Commands.ApproveTemplate;

/// <summary>
/// Handler for approving a template.
/// </summary>
public class ApproveTemplateCommandHandler : IRequestHandler<ApproveTemplateCommand>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public ApproveTemplateCommandHandler(
        IBankStatementTemplateRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ApproveTemplateCommand request, CancellationToken cancellationToken)
    {
        // The raw Guid from the command is wrapped in the typed template id before the lookup.
        var template = await _repository.GetByIdAsync(BankStatementTemplateId.From(request.TemplateId), cancellationToken);

        if (template == null)
        {
            throw NotFoundException.For<BankStatementTemplate>(request.TemplateId);
        }

        // If Approve throws, the update and save below are never reached, so nothing is written.
        template.Approve();

        await _repository.UpdateAsync(template, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
