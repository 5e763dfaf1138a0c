/*
 * Manages the category screen. It owns the category tree and lookup collections, opens an editor
 * dialog for new categories, and exposes one flag telling the view whether the editor or the merge
 * dialog is showing. The editor's save and cancel callbacks close over this instance, so closing
 * and adding run through members of this class. A static helper turns hex colour text such as
 * "#RGB" or "#RRGGBB" into byte channels.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Features.Categories.Commands.CreateCategory;
using RenlaRa.Application.Features.Categories.Commands.DeleteCategory;
using RenlaRa.Application.Features.Categories.Commands.HideCategory;
using RenlaRa.Application.Features.Categories.Commands.ShowCategory;
using RenlaRa.Application.Features.Categories.Commands.UpdateCategory;
using RenlaRa.Application.Features.Categories.Queries.GetCategoriesList;
using RenlaRa.Application.Features.Categories.Queries.GetCategoryHasTransactions;
using RenlaRa.Application.Interfaces;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class CategoryManagerViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly Guid _accountId;
    private readonly ICurrencyService _currencyService;
    private readonly Action<Guid> _onNavigateToTransactionsForCategory;
    private readonly RenlaRa.Desktop.Services.IAnnualCategorySummaryExportService _annualReportService;

    public ObservableCollection<CategoryTreeItemViewModel> Categories { get; } = [];
    
    public ObservableCollection<CategoryLookupItemWrapper> CategoryLookupItems { get; } = [];

    [ObservableProperty]
    private string _newCategoryName = string.Empty;

    [ObservableProperty]
    private CategoryTreeItemViewModel? _selectedCategory;

    public IAsyncRelayCommand OpenCategoryToolsCommand { get; }
    public IRelayCommand AddCategoryCommand { get; }

    public bool IsAnyDialogOpen => IsEditorOpen || IsMergeDialogOpen;
    
    [ObservableProperty]
    private bool _isEditorOpen;

    public CategoryEditorViewModel? EditorViewModel { get; private set; }

    [ObservableProperty]
    private bool _isMergeDialogOpen;
    [ObservableProperty]
    private int _selectedYear;

    private CategoryTreeItemViewModel? _pendingMergeTarget;

    public CategoryManagerViewModel(IMediator mediator, Guid accountId, ICurrencyService currencyService, Action<Guid>? onNavigateToTransactionsForCategory = null, RenlaRa.Desktop.Services.IAnnualCategorySummaryExportService? annualReportService = null)
    {
        _mediator = mediator;
        _accountId = accountId;
        _currencyService = currencyService;
        // A missing navigation callback becomes a no-op, so the field can be invoked without null
        // checks.
        _onNavigateToTransactionsForCategory = onNavigateToTransactionsForCategory ?? (_ => { });
        // When no export service is injected, a default instance is created here.
        _annualReportService = annualReportService ?? new RenlaRa.Desktop.Services.AnnualCategorySummaryExportService();
        // IsAnyDialogOpen is computed, so this self-subscription re-raises it whenever either of
        // its two inputs changes.
        PropertyChanged += OnSelfPropertyChanged;

        // While a load is running, the async command reports that it cannot execute, so the same
        // command cannot start a second load at the same time.
        OpenCategoryToolsCommand = new AsyncRelayCommand(async () => { await LoadCategoriesAsync(); });

        AddCategoryCommand = new RelayCommand(() =>
        {
            // With a null editing id, only hidden categories are left out of the parent list,
            // because no category id equals null. Save starts AddCategoryAsync without awaiting
            // it, so Save returns before the add completes. Cancel closes the dialog and drops the
            // editor.
            EditorViewModel = new CategoryEditorViewModel(
                LocalizationManager.Instance.GetString("AddCategory"),
                Categories,
                null,
                () => { _ = AddCategoryAsync(); },
                () => { IsEditorOpen = false; EditorViewModel = null; });
            
            IsEditorOpen = true;
            // EditorViewModel's setter raises no notification, so the new editor is announced by
            // hand after the dialog flag is set.
            OnPropertyChanged(nameof(EditorViewModel));
        });
    }

    private void OnSelfPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsEditorOpen) || e.PropertyName == nameof(IsMergeDialogOpen))
        {
            OnPropertyChanged(nameof(IsAnyDialogOpen));
        }
    }
}
public partial class CategoryManagerViewModel
{
    /// <summary>
    /// Fills the three colour channels from text and returns whether all three parsed. Surrounding
    /// whitespace and one leading '#' are ignored, and three-digit shorthand is widened by doubling
    /// each digit. Example: " #1e90ff " gives 30, 144, 255; "#F0A" becomes "FF00AA" and gives 255,
    /// 0, 170.
    /// </summary>
    private static bool TryParseHexColor(string? color,
        out byte red,
        out byte green,
        out byte blue)
    {
        // The outputs start at zero so every early false return leaves them defined.
        red = 0;
        green = 0;
        blue = 0;

        if (string.IsNullOrWhiteSpace(color))
        {
            return false;
        }

        var normalized = color.Trim();

        // Only one '#' is stripped, so "##abc" stays four characters long and fails the length
        // check below.
        if (normalized.StartsWith("#"))
        {
            normalized = normalized[1..];
        }

        if (normalized.Length == 3)
        {
            normalized = string.Concat(normalized.Select(character => new string(character, 2)));
        }

        if (normalized.Length != 6)
        {
            return false;
        }

        // Parsing short-circuits. If a later pair fails, the earlier channels keep their parsed
        // values while the failed one is zero, so the outputs are only meaningful when the method
        // returns true.
        return byte.TryParse(normalized[..2],
                   System.Globalization.NumberStyles.HexNumber,
                   null,
                   out red)
               && byte.TryParse(normalized.Substring(2, 2),
                   System.Globalization.NumberStyles.HexNumber,
                   null,
                   out green)
               && byte.TryParse(normalized.Substring(4, 2),
                   System.Globalization.NumberStyles.HexNumber,
                   null,
                   out blue);
    }
}
