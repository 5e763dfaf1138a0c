/*
 * Wraps one group of possibly duplicate payees for selection on screen. The group constructor
 * builds one item view model per DTO item, preselects the item with the highest UsageCount as the
 * target, and marks the whole group selected when Confidence is 80 or more. Items each carry their
 * own IsSelected flag, and SelectTarget keeps exactly one of them set.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Desktop.ViewModels.Payees;

public partial class PayeeDuplicateGroupViewModel : ObservableObject
{
    public int GroupIndex { get; }
    public double Confidence { get; }
    /// <summary>
    /// The format rounds to no decimals, and the percent sign sits outside the format spec, so it
    /// is literal and does not scale the value: 87.6 shows as "88%".
    /// </summary>
    public string ConfidenceDisplay => $"{Confidence:0}%";

    public ObservableCollection<PayeeDuplicateItemViewModel> Items { get; } = new();

    [ObservableProperty]
    private bool _isSelected;

    public PayeeDuplicateGroupViewModel(PayeeDuplicateGroupDto dto)
    {
        GroupIndex = dto.GroupIndex;
        Confidence = dto.Confidence;

        foreach (var item in dto.Items)
            Items.Add(new PayeeDuplicateItemViewModel(item));

        // Default target = most-used
        var mostUsed = Items.MaxBy(i => i.UsageCount);
        if (mostUsed != null)
            mostUsed.IsSelected = true;

        // Auto-select groups with high confidence
        IsSelected = Confidence >= 80;
    }

    /// <summary>
    /// SelectTarget is the only place that raises a change notice for this property, so setting an
    /// item's IsSelected directly does not refresh bindings to it.
    /// </summary>
    public PayeeDuplicateItemViewModel? SelectedTarget =>
        Items.FirstOrDefault(i => i.IsSelected);

    /// <summary>
    /// This is recomputed on each read and never raises a change notice.
    /// </summary>
    public int TotalTransactionCount =>
        Items.Sum(i => i.TransactionCount);

    /// <summary>
    /// Generates SelectTargetCommand. If no item has the given id, every item ends up unselected.
    /// </summary>
    [RelayCommand]
    private void SelectTarget(Guid payeeId)
    {
        foreach (var item in Items)
            item.IsSelected = item.Id == payeeId;
        OnPropertyChanged(nameof(SelectedTarget));
    }
}

public partial class PayeeDuplicateItemViewModel : ObservableObject
{
    public Guid Id { get; }
    public string Name { get; }
    public string NormalizedName { get; }
    public int UsageCount { get; }
    public int TransactionCount { get; }
    public string? CategoryDisplay { get; }

    [ObservableProperty]
    private bool _isSelected;

    public PayeeDuplicateItemViewModel(PayeeDuplicateItemDto dto)
    {
        Id = dto.Id;
        Name = dto.Name;
        NormalizedName = dto.NormalizedName;
        UsageCount = dto.UsageCount;
        TransactionCount = dto.TransactionCount;
        // A null category name is shown as "(none)".
        CategoryDisplay = dto.DefaultCategoryName ?? "(none)";
    }
}
