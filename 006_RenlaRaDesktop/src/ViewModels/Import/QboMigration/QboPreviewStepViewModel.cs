using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// ViewModel for the QBO migration preview step.
/// </summary>
public partial class QboPreviewStepViewModel : ViewModelBase
{
    /// <summary>
    /// Every computed property that reads Preview is listed here; a new one that depends on Preview
    /// must be added too, or the view will keep a stale value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPreview), nameof(CanProceed), nameof(HasValidationIssues), nameof(HasErrors), nameof(HasWarnings), nameof(DateRangeText))]
    private MigrationPreviewDto? _preview;

    /// <summary>
    /// Whether a preview is available.
    /// </summary>
    public bool HasPreview => Preview is not null;

    /// <summary>
    /// Whether the import can proceed.
    /// </summary>
    public bool CanProceed => Preview?.CanImport ?? false;

    /// <summary>
    /// Whether there are validation issues.
    /// </summary>
    public bool HasValidationIssues => (Preview?.ValidationIssues.Count ?? 0) > 0;

    /// <summary>
    /// Whether there are validation errors.
    /// </summary>
    public bool HasErrors => Preview?.ValidationIssues.Any(v => v.Severity == ValidationSeverity.Error) ?? false;

    /// <summary>
    /// Whether there are validation warnings.
    /// </summary>
    public bool HasWarnings => Preview?.ValidationIssues.Any(v => v.Severity == ValidationSeverity.Warning) ?? false;

    /// <summary>
    /// Validation issues (errors and warnings).
    /// </summary>
    public ObservableCollection<ValidationIssueViewModel> ValidationIssues { get; } = [];

    /// <summary>
    /// Account previews.
    /// </summary>
    public ObservableCollection<AccountPreviewDto> AccountPreviews { get; } = [];

    /// <summary>
    /// Sample transactions.
    /// </summary>
    public ObservableCollection<TransactionPreviewDto> SampleTransactions { get; } = [];

    /// <summary>
    /// Initialize with migration preview data.
    /// </summary>
    public void Initialize(MigrationPreviewDto preview)
    {
        // Set before the collections are filled, so the derived flags and date text already match
        // the new preview when the lists start raising change events.
        Preview = preview;

        // Populate validation issues
        ValidationIssues.Clear();
        // Each DTO is wrapped so the view can bind to icon and style values that depend on its
        // severity.
        foreach (var issue in preview.ValidationIssues)
        {
            ValidationIssues.Add(new ValidationIssueViewModel(issue));
        }

        // Populate account previews
        AccountPreviews.Clear();
        foreach (var account in preview.AccountPreviews)
        {
            AccountPreviews.Add(account);
        }

        // Populate sample transactions
        SampleTransactions.Clear();
        foreach (var txn in preview.SampleTransactions)
        {
            SampleTransactions.Add(txn);
        }
    }

    /// <summary>
    /// Date range text for display.
    /// </summary>
    public string DateRangeText
    {
        get
        {
            if (Preview is null)
            {
                return string.Empty;
            }

            // A preview whose start or end date is missing shows a placeholder rather than a
            // half-open range.
            if (Preview.StartDate is null || Preview.EndDate is null)
            {
                return "Unknown date range";
            }

            // Both dates are formatted with the current culture, e.g. "Mar 5, 2023 to Dec 31,
            // 2024".
            return $"{Preview.StartDate:MMM d, yyyy} to {Preview.EndDate:MMM d, yyyy}";
        }
    }
}

/// <summary>
/// ViewModel for a single validation issue.
/// </summary>
public class ValidationIssueViewModel : ViewModelBase
{
    private readonly ValidationIssueDto _issue;

    public ValidationIssueViewModel(ValidationIssueDto issue)
    {
        _issue = issue;
    }

    public string Message => _issue.Message;
    public ValidationSeverity Severity => _issue.Severity;
    public string? AccountName => _issue.AccountName;
    public string? CategoryName => _issue.CategoryName;

    /// <summary>
    /// Any severity other than warning or error, including values added later, falls back to the
    /// info icon.
    /// </summary>
    public string IconName => Severity switch
    {
        ValidationSeverity.Warning => "Warning",
        ValidationSeverity.Error => "ErrorCircle",
        _ => "Info"
    };

    /// <summary>
    /// Lower-case style class names that must match the class selectors used in the view's styles.
    /// </summary>
    public string SeverityClass => Severity switch
    {
        ValidationSeverity.Warning => "warning",
        ValidationSeverity.Error => "error",
        _ => "info"
    };

    public bool IsError => Severity == ValidationSeverity.Error;
    public bool IsWarning => Severity == ValidationSeverity.Warning;
}
