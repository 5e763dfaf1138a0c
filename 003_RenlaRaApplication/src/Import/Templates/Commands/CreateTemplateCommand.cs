/*
 * Creates a bank statement template from a command. The handler builds the aggregate from the bank
 * name, fingerprint and version. It applies each optional JSON value and the notes only when
 * non-empty, adds the template through the repository, commits through the unit of work and
 * returns the new identifier.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Commands;

/// <summary>
/// Command to create a new bank statement template.
/// </summary>
public record CreateTemplateCommand(
    string BankName,
    string BankFingerprint,
    string? FieldMappingsJson = null,
    string? TransactionTableConfigJson = null,
    string TemplateVersion = "1.0.0",
    string? Notes = null
) : ICommand<Guid>;

/// <summary>
/// Handler for CreateTemplateCommand.
/// </summary>
public class CreateTemplateCommandHandler : IRequestHandler<CreateTemplateCommand, Guid>
{
    private readonly IBankStatementTemplateRepository _repository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;

    public CreateTemplateCommandHandler(
        IBankStatementTemplateRepository repository,
        Common.Interfaces.IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateTemplateCommand request, CancellationToken cancellationToken)
    {
        var template = BankStatementTemplate.Create(
            request.BankName,
            request.BankFingerprint,
            request.TemplateVersion);

        // Null and empty strings are both skipped, so the template keeps whatever Create gave
        // these fields; whitespace-only text is not skipped and reaches the setter.
        if (!string.IsNullOrEmpty(request.FieldMappingsJson))
            template.SetFieldMappings(request.FieldMappingsJson);

        if (!string.IsNullOrEmpty(request.TransactionTableConfigJson))
            template.SetTransactionTableConfig(request.TransactionTableConfigJson);

        if (!string.IsNullOrEmpty(request.Notes))
            template.SetNotes(request.Notes);

        await _repository.AddAsync(template, cancellationToken);
        // The id is returned only after SaveChangesAsync completes, so a failed save throws
        // instead of handing back an id.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return template.Id.Value;
    }
}
