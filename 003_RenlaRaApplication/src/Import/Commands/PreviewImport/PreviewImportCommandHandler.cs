/*
 * Answers a preview request by passing its stream, file name, account, options and cancellation
 * token unchanged to the import service and returning that service's result.
 */
using MediatR;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;

namespace RenlaRa.Application.Import.Commands.PreviewImport;

public class PreviewImportCommandHandler(IImportService importService) : IRequestHandler<PreviewImportCommand, ImportPreviewDto>
{
    public async Task<ImportPreviewDto> Handle(PreviewImportCommand request, CancellationToken cancellationToken)
    {
        return await importService.PreviewAsync(request.FileStream, request.FileName, request.AccountId, request.Options, cancellationToken);
    }
}
