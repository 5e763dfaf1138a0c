/*
 * Publishes a stored template. The handler loads it by id and throws NotFoundException when it is
 * absent. Otherwise it calls the aggregate's Publish, passes the template to the repository's
 * UpdateAsync and commits through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Commands.PublishTemplate;

/// <summary>
/// Command to publish a template.
/// </summary>
public record PublishTemplateCommand(Guid TemplateId) : ICommand;

/// <summary>
/// Handler for PublishTemplateCommand.
/// </summary>
public class PublishTemplateCommandHandler : IRequestHandler<PublishTemplateCommand>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;

    public PublishTemplateCommandHandler(
        IBankStatementTemplateRepository repository,
        Common.Interfaces.IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(PublishTemplateCommand request, CancellationToken cancellationToken)
    {
        var template = await _repository.GetByIdAsync(BankStatementTemplateId.From(request.TemplateId), cancellationToken);
        if (template == null)
            throw NotFoundException.For<BankStatementTemplate>(request.TemplateId);

        // Publish runs before any persistence call, so if it throws, UpdateAsync and
        // SaveChangesAsync are never reached and this handler saves nothing.
        template.Publish();
        await _repository.UpdateAsync(template, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
