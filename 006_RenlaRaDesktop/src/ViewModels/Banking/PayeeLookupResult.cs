/*
 * Holds one AI provider's payee lookup outcome as bindable state, and derives whether a category
 * exists and whether its apply button should still appear.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class PayeeLookupResult : ObservableObject
{
    [ObservableProperty]
    private bool _isSuccess;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string? _suggestedCategory;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowApplyButton))]
    private bool _isCategoryApplied;

    public AIProvider Provider { get; init; }
    public string ProviderName { get; init; } = string.Empty;
    
    /// <summary>
    /// Starts true, so a newly created result shows as pending until its lookup finishes.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading = true;

    [ObservableProperty]
    private string _content = string.Empty;

    public bool HasCategory => !string.IsNullOrEmpty(SuggestedCategory);
    public bool ShowApplyButton => HasCategory && !IsCategoryApplied;

    /// <summary>
    /// The computed HasCategory and ShowApplyButton get no automatic notifications, so without
    /// these raises their bindings would go stale.
    /// </summary>
    partial void OnSuggestedCategoryChanged(string? value)
    {
        OnPropertyChanged(nameof(HasCategory));
        OnPropertyChanged(nameof(ShowApplyButton));
    }
}
