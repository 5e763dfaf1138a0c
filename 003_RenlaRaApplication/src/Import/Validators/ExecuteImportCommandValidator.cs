/*
 * Declares FluentValidation rules for executing an import: a readable stream, a file name whose
 * extension the injected import service accepts, a non-empty account ID and non-null options. When
 * row numbers are supplied, each must be positive.
 */
using FluentValidation;
using RenlaRa.Application.Import.Commands.ExecuteImport;
using RenlaRa.Application.Import.Interfaces;

namespace RenlaRa.Application.Import.Validators;

/// <summary>
/// Provides validation rules for the <see cref="ExecuteImportCommand"/> operation.
/// </summary>
public class ExecuteImportCommandValidator : AbstractValidator<ExecuteImportCommand>
{
    private readonly IImportService _importService;

    /// <summary>
    /// Initializes a new instance of <see cref="ExecuteImportCommandValidator"/>.
    /// </summary>
    /// <param name="importService">The import service used for extension validation.</param>
    public ExecuteImportCommandValidator(IImportService importService)
    {
        _importService = importService;

        RuleFor(x => x.FileStream)
            .NotNull().WithMessage("File stream is required.")
            .Must(stream => stream is null || stream.CanRead).WithMessage("File stream must be readable.");

        RuleFor(x => x.FileName)
            .NotEmpty().WithMessage("File name is required.")
            .Must(BeASupportedExtension).WithMessage(x => $"File extension is not supported. Supported extensions: {string.Join(", ", _importService.GetSupportedExtensions())}");

        RuleFor(x => x.AccountId)
            .NotEmpty().WithMessage("Account ID is required.");

        RuleFor(x => x.Options)
            .NotNull().WithMessage("Import options are required.");

        When(x => x.SelectedRows is not null, () =>
        {
            RuleFor(x => x.SelectedRows)
                .Must(rows => rows is null || rows.All(r => r > 0))
                .WithMessage("Selected row numbers must be positive integers.");
        });
    }

    private bool BeASupportedExtension(string fileName) =>
        _importService.IsSupported(fileName);
}
