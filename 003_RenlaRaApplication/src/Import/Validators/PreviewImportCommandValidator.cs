/*
 * Declares the FluentValidation rules checked before an import preview. It uses the same stream,
 * file name, account and options rules as the execute validator, with no rule on selected rows.
 */
using FluentValidation;
using RenlaRa.Application.Import.Commands.PreviewImport;
using RenlaRa.Application.Import.Interfaces;

namespace RenlaRa.Application.Import.Validators;

/// <summary>
/// Provides validation rules for the <see cref="PreviewImportCommand"/> operation.
/// </summary>
public class PreviewImportCommandValidator : AbstractValidator<PreviewImportCommand>
{
    private readonly IImportService _importService;

    /// <summary>
    /// Initializes a new instance of <see cref="PreviewImportCommandValidator"/>.
    /// </summary>
    /// <param name="importService">The import service used for extension validation.</param>
    public PreviewImportCommandValidator(IImportService importService)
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
    }

    /// <summary>
    /// Whether a file name is supported is left entirely to the import service's IsSupported check.
    /// </summary>
    private bool BeASupportedExtension(string fileName) =>
        _importService.IsSupported(fileName);
}
