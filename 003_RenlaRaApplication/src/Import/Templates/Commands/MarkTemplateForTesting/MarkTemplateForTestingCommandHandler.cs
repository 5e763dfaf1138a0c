/*
 * Looks up a template by id, marks it as under testing through the domain object, and then updates
 * it in the repository and saves through the unit of work.
 */
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Import;
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Import.Templates.Commands.MarkTemplateForTesting;

/// <summary>
/// Handler for marking a template as under testing.
/// </summary>
public class MarkTemplateForTestingCommandHandler : IRequestHandler<MarkTemplateForTestingCommand>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public MarkTemplateForTestingCommandHandler(
        IBankStatementTemplateRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(MarkTemplateForTestingCommand request, CancellationToken cancellationToken)
    {
        var template = await _repository.GetByIdAsync(BankStatementTemplateId.From(request.TemplateId), cancellationToken);

        // A null lookup result throws a not-found error carrying the requested Guid, so no state
        // change or save happens.
        if (template == null)
        {
            throw NotFoundException.For<BankStatementTemplate>(request.TemplateId);
        }

        template.MarkForTesting();

        await _repository.UpdateAsync(template, cancellationToken);
        // The save runs last, after the state change and the repository update. If MarkForTesting
        // throws, neither call is reached.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
