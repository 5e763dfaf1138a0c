/*
 * Handles the execute-import command by passing the uploaded file and its name, the target
 * account, options, selected rows, category overrides and the account number read from the file to
 * the import service. It returns that service's result unchanged, and the cancellation token is
 * passed on.
 */
using MediatR;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;

namespace RenlaRa.Application.Import.Commands.ExecuteImport;

public class ExecuteImportCommandHandler : IRequestHandler<ExecuteImportCommand, ImportResultDto>
{
    private readonly IImportService _importService;

    public ExecuteImportCommandHandler(IImportService importService)
    {
        _importService = importService;
    }

    public async Task<ImportResultDto> Handle(
        ExecuteImportCommand request,
        CancellationToken cancellationToken)
    {
        return await _importService.ImportAsync(
            request.FileStream,
            request.FileName,
            request.AccountId,
            request.Options,
            request.SelectedRows,
            request.CategoryOverrides,
            request.AccountNumberFromFile,
            cancellationToken);
    }
}
