/*
 * Asks to preview importing an uploaded file into an account, without execution's row selection or
 * overrides.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.Import.Commands.PreviewImport;

public record PreviewImportCommand(
    Stream FileStream,
    string FileName,
    Guid AccountId,
    ImportOptionsDto Options) : IQuery<ImportPreviewDto>;
