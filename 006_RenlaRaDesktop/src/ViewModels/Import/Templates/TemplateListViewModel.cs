/*
 * Lists bank-statement templates and drives their lifecycle from the UI, sending each request
 * through MediatR and reflecting the outcome in bindable properties. Commands generated from the
 * [RelayCommand] methods load the list, delete, edit, export to JSON, import from JSON and move a
 * template between statuses. Every command that changes stored data calls LoadTemplatesAsync
 * afterwards, except delete, so the shared Templates collection shows the stored state. Feedback
 * goes through ErrorMessage and SuccessMessage, and each success message is cleared five seconds
 * later. The file commands need TopLevel to be set, because they open its storage pickers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Import.Templates.Commands;
using RenlaRa.Application.Import.Templates.Commands.ApproveTemplate;
using RenlaRa.Application.Import.Templates.Commands.DeprecateTemplate;
using RenlaRa.Application.Import.Templates.Commands.MarkTemplateForTesting;
using RenlaRa.Application.Import.Templates.Commands.PublishTemplate;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Application.Import.Templates.Queries;
using RenlaRa.Domain.Import;
using System.Collections.ObjectModel;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace RenlaRa.Desktop.ViewModels.Import.Templates;

public partial class TemplateListViewModel : ViewModelBase
{
    /// <summary>
    /// Null only when the parameterless constructor is used; every command that sends a request
    /// checks it first and does nothing while it is null.
    /// </summary>
    private readonly IMediator? _mediator;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string? _successMessage;

    [ObservableProperty]
    private BankStatementTemplateDto? _selectedTemplate;

    public System.Action<BankStatementTemplateDto>? OnEditTemplate { get; set; }
    public System.Action<BankStatementTemplateDto>? OnExportTemplate { get; set; }
    /// <summary>
    /// Supplies the StorageProvider for the export and import pickers; both commands return without
    /// feedback while this is unset.
    /// </summary>
    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// One instance for the view model's lifetime: loading clears and refills it rather than
    /// replacing it, so bound views keep observing the same collection.
    /// </summary>
    public ObservableCollection<BankStatementTemplateDto> Templates { get; } = new();

    public TemplateListViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Fills two sample entries and leaves the mediator null, so load, delete, import and the
    /// status commands return at once; export still works if TopLevel is set.
    /// </summary>
    public TemplateListViewModel()
    {
        _mediator = null;
        Templates.Add(new BankStatementTemplateDto
        {
            Id = Guid.NewGuid(),
            BankName = "Chase Bank",
            TemplateVersion = "1.0",
            UsageCount = 15,
            SuccessfulUsageCount = 14,
            SuccessRate = 0.93m,
            Status = TemplateStatus.Approved,
            CreatedAt = DateTime.Now.AddDays(-30),
            ModifiedAt = DateTime.Now.AddDays(-5)
        });
        Templates.Add(new BankStatementTemplateDto
        {
            Id = Guid.NewGuid(),
            BankName = "Bank of America",
            TemplateVersion = "1.0",
            UsageCount = 8,
            SuccessfulUsageCount = 7,
            SuccessRate = 0.875m,
            Status = TemplateStatus.Draft,
            CreatedAt = DateTime.Now.AddDays(-10),
            ModifiedAt = DateTime.Now.AddDays(-2)
        });
    }

    [RelayCommand]
    public async Task LoadTemplatesAsync()
    {
        if (_mediator is null)
            return;

        try
        {
            IsLoading = true;
            ErrorMessage = null;

            // If the query throws, the catch runs before Clear, so the previously shown list stays
            // in place.
            var templates = await _mediator.Send(new GetAllTemplatesQuery());

            Templates.Clear();
            foreach (var template in templates)
            {
                Templates.Add(template);
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to load templates: {ex.Message}";
        }
        finally
        {
            // Reset in finally so a failed query cannot leave the loading state set.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DeleteTemplateAsync(BankStatementTemplateDto template)
    {
        if (_mediator is null || template is null)
            return;

        try
        {
            await _mediator.Send(new DeleteTemplateCommand(template.Id));
            // Reached only after the delete request succeeds; if Send throws, the item stays in
            // the list and the error is shown.
            Templates.Remove(template);

            // Compared by Id, so the selection is cleared even when it holds a different DTO
            // instance for the same template.
            if (SelectedTemplate?.Id == template.Id)
            {
                SelectedTemplate = null;
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to delete template: {ex.Message}";
        }
    }

    /// <summary>
    /// Written files use camelCase names, indented for readability.
    /// </summary>
    private static readonly JsonSerializerOptions JsonWriteOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Case-insensitive reading lets the camelCase names written by JsonWriteOptions bind back to
    /// the DTO's properties, so an exported file imports again.
    /// </summary>
    private static readonly JsonSerializerOptions JsonReadOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    [RelayCommand]
    private async Task ExportTemplateAsync(BankStatementTemplateDto template)
    {
        if (template is null || TopLevel is null)
            return;

        try
        {
            // For example, "Chase Bank" becomes "Chase_Bank_template.json".
            var safeFileName = SanitizeFileName(template.BankName) + "_template.json";

            var file = await TopLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export Template",
                SuggestedFileName = safeFileName,
                DefaultExtension = "json",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType("JSON Template")
                    {
                        Patterns = new[] { "*.json" }
                    }
                }
            });

            // A null result means the save dialog was dismissed, so nothing is written and no
            // message is shown.
            if (file is null)
                return;

            var exportedTemplate = ExportedTemplateDto.FromTemplateDto(template);
            var json = JsonSerializer.Serialize(exportedTemplate, JsonWriteOptions);

            // The writer is declared second, so it is disposed first and flushes its buffered text
            // into the stream before the stream closes.
            await using var stream = await file.OpenWriteAsync();
            await using var writer = new StreamWriter(stream);
            await writer.WriteAsync(json);

            SuccessMessage = $"Template '{template.BankName}' exported successfully.";
            ClearSuccessMessageAfterDelay();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to export template: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ImportTemplateAsync()
    {
        if (_mediator is null || TopLevel is null)
            return;

        try
        {
            // Both messages are cleared up front, so a cancelled picker or any early return leaves
            // no stale feedback from an earlier command.
            ErrorMessage = null;
            SuccessMessage = null;

            var files = await TopLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Import Template",
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType("JSON Template")
                    {
                        Patterns = new[] { "*.json" }
                    }
                }
            });

            // An empty list means the open dialog was dismissed.
            if (files.Count == 0)
                return;

            await using var stream = await files[0].OpenReadAsync();
            using var reader = new StreamReader(stream);
            var json = await reader.ReadToEndAsync();

            ExportedTemplateDto? importedTemplate;

            try
            {
                // Malformed JSON is caught here so it gets a format-specific message instead of
                // the generic import failure below.
                importedTemplate = JsonSerializer.Deserialize<ExportedTemplateDto>(json, JsonReadOptions);
            }
            catch (JsonException ex)
            {
                ErrorMessage = $"Invalid template file format: {ex.Message}";
                return;
            }

            // Deserialize returns null for a file whose content is the JSON literal null.
            if (importedTemplate is null)
            {
                ErrorMessage = "Failed to parse template file. The file appears to be empty or invalid.";
                return;
            }

            // Name and fingerprint are checked before any request is sent; the fingerprint is the
            // key used below to find an existing template.
            if (string.IsNullOrWhiteSpace(importedTemplate.BankName))
            {
                ErrorMessage = "Invalid template: Bank name is required.";
                return;
            }

            if (string.IsNullOrWhiteSpace(importedTemplate.BankFingerprint))
            {
                ErrorMessage = "Invalid template: Bank fingerprint is required.";
                return;
            }

            var existingTemplates = await _mediator.Send(
                new GetTemplateByFingerprintQuery(importedTemplate.BankFingerprint));

            // Any match by fingerprint blocks the import, and only the first match is named in the
            // message; the user must delete the existing template to replace it.
            if (existingTemplates.Count > 0)
            {
                var existing = existingTemplates[0];
                ErrorMessage = $"A template for this bank statement format already exists: " +
                               $"'{existing.BankName}' (version {existing.TemplateVersion}). " +
                               $"Delete it first if you want to replace it.";
                return;
            }

            await _mediator.Send(new CreateTemplateCommand(
                importedTemplate.BankName,
                importedTemplate.BankFingerprint,
                importedTemplate.FieldMappingsJson,
                importedTemplate.TransactionTableConfigJson,
                importedTemplate.TemplateVersion,
                importedTemplate.Notes));

            // Reloads rather than adding locally, so the list shows the template as it was stored.
            // LoadTemplatesAsync handles its own failures through ErrorMessage, so the success
            // message below is set either way.
            await LoadTemplatesAsync();

            SuccessMessage = $"Template '{importedTemplate.BankName}' imported successfully.";
            ClearSuccessMessageAfterDelay();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to import template: {ex.Message}";
        }
    }

    /// <summary>
    /// Fire-and-forget: callers do not await it. After 5000 ms (five seconds) it sets
    /// SuccessMessage to null, whatever message it holds at that moment.
    /// </summary>
    private async void ClearSuccessMessageAfterDelay()
    {
        await Task.Delay(5000);
        SuccessMessage = null;
    }

    private static string SanitizeFileName(string name)
    {
        var invalidChars = System.IO.Path.GetInvalidFileNameChars();
        // Splits on every character not allowed in file names, drops empty pieces and joins with
        // underscores, then replaces spaces. For example, "A//B Bank" splits into "A" and "B
        // Bank", joins to "A_B Bank" and becomes "A_B_Bank".
        var sanitized = string.Join("_", name.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));
        return sanitized.Replace(" ", "_");
    }

    [RelayCommand]
    private void EditTemplate(BankStatementTemplateDto template)
    {
        // Navigation to the editor belongs to whoever sets OnEditTemplate; while it is unset the
        // command does nothing.
        OnEditTemplate?.Invoke(template);
    }

    /// <summary>
    /// Any status value not listed here maps to "Unknown".
    /// </summary>
    public static string GetStatusDisplay(TemplateStatus status) => status switch
    {
        TemplateStatus.Draft => "Draft",
        TemplateStatus.Testing => "Testing",
        TemplateStatus.Approved => "Approved",
        TemplateStatus.Published => "Published",
        TemplateStatus.Deprecated => "Deprecated",
        _ => "Unknown"
    };

    [RelayCommand]
    private async Task MarkForTestingAsync(BankStatementTemplateDto template)
    {
        if (_mediator is null || template is null)
            return;

        try
        {
            ErrorMessage = null;
            // The status change is sent by Id only; the reload that follows shows the updated
            // status, while the message uses the bank name from the DTO that was passed in.
            await _mediator.Send(new MarkTemplateForTestingCommand(template.Id));
            await LoadTemplatesAsync();
            SuccessMessage = $"Template '{template.BankName}' marked for testing.";
            ClearSuccessMessageAfterDelay();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to mark template for testing: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ApproveTemplateAsync(BankStatementTemplateDto template)
    {
        if (_mediator is null || template is null)
            return;

        try
        {
            ErrorMessage = null;
            // Sent by Id, like the other status commands, then followed by a full reload.
            await _mediator.Send(new ApproveTemplateCommand(template.Id));
            await LoadTemplatesAsync();
            SuccessMessage = $"Template '{template.BankName}' approved.";
            ClearSuccessMessageAfterDelay();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to approve template: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task PublishTemplateAsync(BankStatementTemplateDto template)
    {
        if (_mediator is null || template is null)
            return;

        try
        {
            ErrorMessage = null;
            // Sent by Id, like the other status commands, then followed by a full reload.
            await _mediator.Send(new PublishTemplateCommand(template.Id));
            await LoadTemplatesAsync();
            SuccessMessage = $"Template '{template.BankName}' published.";
            ClearSuccessMessageAfterDelay();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to publish template: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task DeprecateTemplateAsync(BankStatementTemplateDto template)
    {
        if (_mediator is null || template is null)
            return;

        try
        {
            ErrorMessage = null;
            // The second argument of DeprecateTemplateCommand is always null from this command.
            await _mediator.Send(new DeprecateTemplateCommand(template.Id, null));
            await LoadTemplatesAsync();
            SuccessMessage = $"Template '{template.BankName}' deprecated.";
            ClearSuccessMessageAfterDelay();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to deprecate template: {ex.Message}";
        }
    }
}
