/*
 * Loads a template by id, deprecates it and, when a reason is given, records that reason in its
 * notes. It then updates the template in the repository and saves through the unit of work. An
 * unknown id ends in a not-found error.
 */
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Import;
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Import.Templates.Commands.DeprecateTemplate;

/// <summary>
/// Handler for deprecating a template.
/// </summary>
public class DeprecateTemplateCommandHandler : IRequestHandler<DeprecateTemplateCommand>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeprecateTemplateCommandHandler(
        IBankStatementTemplateRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeprecateTemplateCommand request, CancellationToken cancellationToken)
    {
        var template = await _repository.GetByIdAsync(BankStatementTemplateId.From(request.TemplateId), cancellationToken);

        if (template == null)
        {
            throw NotFoundException.For<BankStatementTemplate>(request.TemplateId);
        }

        template.Deprecate();

        // A null, empty or whitespace-only reason leaves the notes as they are. For example,
        // Reason "layout changed" becomes the note "Deprecated: layout changed".
        if (!string.IsNullOrWhiteSpace(request.Reason))
        {
            template.SetNotes($"Deprecated: {request.Reason}");
        }

        // The deprecation and any note are both set before the single update and save, so they are
        // written together.
        await _repository.UpdateAsync(template, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
