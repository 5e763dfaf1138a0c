/*
 * Applies edits to an existing template. The handler loads it by id and throws
 * InvalidOperationException when none is found. It changes the bank name only when a non-blank one
 * is given, sets the field mappings, table config and notes to the request's values as they are,
 * then commits through the unit of work and returns Unit.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Commands;

/// <summary>
/// Command to update an existing bank statement template.
/// </summary>
public record UpdateTemplateCommand(
    Guid Id,
    string? BankName,
    string? FieldMappingsJson,
    string? TransactionTableConfigJson,
    string? Notes
) : IRequest<Unit>;

/// <summary>
/// Handler for UpdateTemplateCommand.
/// </summary>
public class UpdateTemplateCommandHandler : IRequestHandler<UpdateTemplateCommand, Unit>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;

    public UpdateTemplateCommandHandler(
        IBankStatementTemplateRepository repository,
        Common.Interfaces.IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(UpdateTemplateCommand request, CancellationToken cancellationToken)
    {
        var id = new BankStatementTemplateId(request.Id);
        var template = await _repository.GetByIdAsync(id, cancellationToken);

        if (template == null)
            throw new InvalidOperationException($"Template with ID {request.Id} not found.");

        if (!string.IsNullOrWhiteSpace(request.BankName))
            template.UpdateBankName(request.BankName);

        // Unlike BankName, these three values are set even when null or empty, so leaving one out
        // of the request passes null to its setter.
        template.SetFieldMappings(request.FieldMappingsJson);
        template.SetTransactionTableConfig(request.TransactionTableConfigJson);
        template.SetNotes(request.Notes);

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
