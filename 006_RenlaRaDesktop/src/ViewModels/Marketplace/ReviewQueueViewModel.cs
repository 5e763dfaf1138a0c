/*
 * Loads categories and unmapped fee lines through the mediator, merges lines that share a
 * description into one reviewable row, and lets the user pick a category for each row. LoadAsync
 * fills the category lookup first, then RefreshFeesAsync rebuilds the rows. Categorizing sends a
 * bulk mapping command and then refetches the rows, while ignoring only drops a row from the
 * screen. The parent reacts through OnClose and OnRefreshBadge, and UnmappedFeeGroupViewModel
 * holds each row's totals, options and chosen category.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Marketplace.Commands.BulkApplyFeeMapping;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetAllUnmappedFees;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// YNAB-style batch review queue. Fetches all unmapped fee entries, groups by NormalizedDescription,
/// and presents one row per unique description for rapid category assignment.
/// </summary>
public partial class ReviewQueueViewModel : ViewModelBase
{
    private readonly ISender _mediator;

    [ObservableProperty]
    private int _totalUnmappedCount;

    [ObservableProperty]
    private bool _isEmpty;

    public Action? OnClose { get; set; }
    /// <summary>Called after categorization so the parent can refresh the badge count.</summary>
    public Action? OnRefreshBadge { get; set; }

    public ObservableCollection<UnmappedFeeGroupViewModel> FeeGroups { get; } = [];
    public ObservableCollection<CategoryLookupItemWrapper> CategoryLookupItems { get; } = [];

    public ReviewQueueViewModel(ISender mediator)
    {
        _mediator = mediator;
    }

    public async Task LoadAsync()
    {
        IsLoading = true;
        ClearError();
        try
        {
            // Categories are loaded before fees because CategorizeAsync reads TypeLabel from
            // CategoryLookupItems; if no matching item is found there, a line is sent as a fee.
            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            CategoryLookupItems.Clear();
            foreach (var cat in categories)
                CategoryLookupItems.Add(new CategoryLookupItemWrapper(cat.Id, cat.FullPath, cat.Type));

            await RefreshFeesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load review queue: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task RefreshFeesAsync()
    {
        var fees = await _mediator.Send(new GetAllUnmappedFeesQuery());

        FeeGroups.Clear();
        // The grouping key falls back to AmountDescription when NormalizedDescription is null.
        // Rows with more lines come first, and ties go to the larger absolute total: for two
        // 3-line groups summing -12 and 5, the -12 group is listed first.
        var groups = fees
            .GroupBy(f => f.NormalizedDescription ?? f.AmountDescription)
            .OrderByDescending(g => g.Count())
            .ThenByDescending(g => Math.Abs(g.Sum(f => f.Amount)));

        foreach (var group in groups)
        {
            FeeGroups.Add(new UnmappedFeeGroupViewModel
            {
                NormalizedDescription = group.Key,
                TotalAmount = group.Sum(f => f.Amount),
                InstanceCount = group.Count(),
                ApplyToAll = true,
                RememberRule = false,
                Lines = group.ToList()
            });
        }

        // This counts lines, not rows: groups of 3 and 1 lines give 4.
        TotalUnmappedCount = fees.Count;
        IsEmpty = FeeGroups.Count == 0;
    }

    [RelayCommand]
    private async Task CategorizeAsync(UnmappedFeeGroupViewModel group)
    {
        // With no category selected, the command returns without changing the loading or error
        // state.
        if (group.SelectedCategoryId is not { } categoryId) return;

        IsLoading = true;
        ClearError();
        try
        {
            // With ApplyToAll off, only the first line in the group's fetched order is mapped. The
            // rest stay unmapped and reappear as a smaller group after the refresh.
            var lineIds = (group.ApplyToAll ? group.Lines : group.Lines.Take(1).ToList())
                .Select(l => l.SettlementLineId)
                .ToList();

            // A line mapped to an income category counts as a sale, any other as a fee.
            var lineCategory = CategoryLookupItems.FirstOrDefault(c => c.Id == categoryId)?.TypeLabel == "Income"
                ? SettlementLineCategory.Sales
                : SettlementLineCategory.Fee;
            await _mediator.Send(new BulkApplyFeeMappingCommand(
                lineIds,
                categoryId,
                lineCategory,
                group.RememberRule,
                group.NormalizedDescription));

            // The refetch creates new row objects, so selections on other rows are cleared and
            // previously ignored rows come back if they are still unmapped.
            await RefreshFeesAsync();
            // The badge callback runs only after the command and the refresh both succeed.
            OnRefreshBadge?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to categorize: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Ignore(UnmappedFeeGroupViewModel group)
    {
        // Simply removing from view without persisting anything
        FeeGroups.Remove(group);
        // The total is rebuilt from the rows that remain, so the ignored row's lines drop out of
        // the count until the next refresh.
        TotalUnmappedCount = FeeGroups.Sum(g => g.InstanceCount);
        IsEmpty = FeeGroups.Count == 0;
    }

    [RelayCommand]
    private void Close() => OnClose?.Invoke();
}

public partial class UnmappedFeeGroupViewModel : ObservableObject
{
    [ObservableProperty]
    private string _normalizedDescription = string.Empty;

    [ObservableProperty]
    private decimal _totalAmount;

    [ObservableProperty]
    private int _instanceCount;

    [ObservableProperty]
    private bool _applyToAll = true;

    [ObservableProperty]
    private bool _rememberRule;

    [ObservableProperty]
    private Guid? _selectedCategoryId;

    /// <summary>
    /// The order of these lines decides which one is mapped when ApplyToAll is off.
    /// </summary>
    public List<UnmappedFeeDto> Lines { get; set; } = [];

    public string InstanceCountText => InstanceCount == 1 ? "1 instance" : $"{InstanceCount} instances";
    public string ApplyToAllText => InstanceCount == 1 ? "Apply to all 1 instance" : $"Apply to all {InstanceCount} instances";

    /// <summary>
    /// InstanceCountText and ApplyToAllText are computed from InstanceCount rather than stored, so
    /// the bindings only update because both are announced here.
    /// </summary>
    partial void OnInstanceCountChanged(int value)
    {
        OnPropertyChanged(nameof(InstanceCountText));
        OnPropertyChanged(nameof(ApplyToAllText));
    }
}
