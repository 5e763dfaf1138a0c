/*
 * Represents one payee's row in a category-consistency view: a snapshot of how that payee's
 * transactions are split across categories, plus the user's chosen target category. Choosing a
 * target updates the derived category lookup and the count of transactions that would change.
 * Applying hands the whole row to a callback supplied by the owner. CategoryOptionItem compares by
 * Id alone.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class PayeeConsistencyRowViewModel : ObservableObject
{
    public string NormalizedPayee { get; init; }
    public string DisplayPayee { get; init; }
    public int TotalTransactionCount { get; init; }
    /// <summary>
    /// Defaults to empty so CategoryCount and the breakdown string work when no snapshot is
    /// supplied.
    /// </summary>
    public IReadOnlyList<PayeeCategoryBreakdownDto> Categories { get; init; } = Array.Empty<PayeeCategoryBreakdownDto>();
    /// <summary>
    /// Supplied by the owner; when it is null, ApplyFix does nothing.
    /// </summary>
    public Func<PayeeConsistencyRowViewModel, Task>? ApplyFixCallback { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AffectedTransactionCount))]
    private bool _isSelected = true; // Selected by default

    [ObservableProperty]
    private bool _isApplying;

    /// <summary>The category all transactions should be consolidated into.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FixToCategory))]
    [NotifyPropertyChangedFor(nameof(AffectedTransactionCount))]
    private Guid? _fixToCategoryId;

    /// <summary>Full category list for the per-row dropdown.</summary>
    public ObservableCollection<CategoryOptionItem> AvailableCategories { get; } = new();

    /// <summary>Tree-view items for the per-row category selection flyout.</summary>
    public ObservableCollection<CategoryLookupItemWrapper> CategoryLookupItems { get; } = new();

    public int CategoryCount => Categories.Count;

    /// <summary>Pre-rendered breakdown string for the current snapshot.</summary>
    public string CategoryBreakdown => string.Join(", ",
        Categories.Select(c => $"{c.CategoryName}({c.Percentage:0.#}%)"));

    /// <summary>The full <see cref="CategoryOptionItem"/> matching <see cref="FixToCategoryId"/>.</summary>
    public CategoryOptionItem? FixToCategory =>
        FixToCategoryId is null ? null : AvailableCategories.FirstOrDefault(c => c.Id == FixToCategoryId.Value);

    /// <summary>How many transactions would actually change (total minus those already bound to the chosen category).</summary>
    public int AffectedTransactionCount
    {
        get
        {
            // No target is resolved, either because none is chosen or because its Id is not in
            // AvailableCategories, so every transaction counts.
            if (FixToCategory is null) return TotalTransactionCount;
            // For example, 10 total with 4 already in the target gives 6; a target absent from the
            // breakdown gives 0 bound, so all 10.
            var alreadyBound = Categories.FirstOrDefault(c => c.CategoryId == FixToCategory.Id)?.TransactionCount ?? 0;
            return TotalTransactionCount - alreadyBound;
        }
    }

    /// <summary>
    /// Setting the Id raises change notifications for FixToCategory and AffectedTransactionCount.
    /// </summary>
    [RelayCommand]
    private void SelectCategory(Guid categoryId) => FixToCategoryId = categoryId;

    [RelayCommand]
    private async Task ApplyFixAsync()
    {
        // IsApplying is checked here but not set by this method.
        if (IsApplying || FixToCategory is null) return;
        if (ApplyFixCallback is not null) await ApplyFixCallback(this);
    }
}

public class CategoryOptionItem : IEquatable<CategoryOptionItem>
{
    public Guid Id { get; init; }
    public string Name { get; init; }
    public string? Icon { get; init; }
    public string UsageType { get; init; } = "Either";
    public override string ToString() => Name;
    /// <summary>
    /// Two items with the same Id are equal even if their names differ; GetHashCode also uses only
    /// the Id, so hashing stays consistent.
    /// </summary>
    public bool Equals(CategoryOptionItem? other) => other is not null && Id == other.Id;
    public override bool Equals(object? obj) => Equals(obj as CategoryOptionItem);
    public override int GetHashCode() => Id.GetHashCode();
}
