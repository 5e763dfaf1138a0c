/*
 * Carries everything needed to import an uploaded file into an account, plus optional row
 * selection, category overrides and a file account number.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.Import.Commands.ExecuteImport;

public record ExecuteImportCommand(
    Stream FileStream,
    string FileName,
    Guid AccountId,
    ImportOptionsDto Options,
    IReadOnlyList<int>? SelectedRows = null,
    IReadOnlyDictionary<int, CategoryOverrideDto>? CategoryOverrides = null,
    string? AccountNumberFromFile = null) : ICommand<ImportResultDto>;
