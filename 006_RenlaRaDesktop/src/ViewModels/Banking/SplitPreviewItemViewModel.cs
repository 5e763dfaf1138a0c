using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// Represents a single line item for split preview display.
/// </summary>
public partial class SplitPreviewItemViewModel : ObservableObject
{
    /// <summary>Product description or "Shipping & Handling"</summary>
    [ObservableProperty]
    private string _description = string.Empty;

    /// <summary>Line item amount</summary>
    [ObservableProperty]
    private decimal _amount;

    /// <summary>Suggested category name</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCategory))]
    [NotifyPropertyChangedFor(nameof(CategoryDisplayName))]
    private string? _categoryName;

    /// <summary>Suggested category ID</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCategory))]
    [NotifyPropertyChangedFor(nameof(CategoryDisplayName))]
    private Guid? _categoryId;

    /// <summary>Transaction type: "Personal" or "Business"</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBusiness))]
    [NotifyPropertyChangedFor(nameof(IsPersonal))]
    private string _transactionType = "Personal";

    /// <summary>Track if this is an individual item or shipping</summary>
    public Guid? ItemId { get; init; }

    /// <summary>Whether this row represents Amazon shipping charges.</summary>
    public bool IsShipping { get; init; }

    /// <summary>Original Amazon category for this line item.</summary>
    public string? AmazonCategory { get; init; }

    /// <summary>Selected category path override (for AI workflow state)</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCategory))]
    private string? _selectedCategoryPath;

    /// <summary>True if this item is currently being AI categorized</summary>
    [ObservableProperty]
    private bool _isCategorizingAI;

    /// <summary>
    /// Only a non-empty name is copied into SelectedCategoryPath. Clearing CategoryName leaves the
    /// earlier path in place.
    /// </summary>
    partial void OnCategoryNameChanged(string? value)
    {
        // Sync SelectedCategoryPath with CategoryName when CategoryName changes
        // This ensures UI displays the AI-suggested category correctly
        if (!string.IsNullOrEmpty(value) && SelectedCategoryPath != value)
        {
            // Setting this also raises HasCategory, but HasCategory only checks CategoryId.
            SelectedCategoryPath = value;
        }
    }

    /// <summary>Formatted amount string for display</summary>
    public string AmountDisplay => Amount.ToString("C");

    /// <summary>Whether this item has a category assigned</summary>
    public bool HasCategory => CategoryId.HasValue;

    /// <summary>Display name for the category (or "Uncategorized")</summary>
    public string CategoryDisplayName => CategoryName ?? "Uncategorized";

    /// <summary>Whether this item is marked as Business</summary>
    public bool IsBusiness
    {
        // Business and Personal behave like a radio pair. Setting one to false does nothing, and
        // the switch happens when the other is set to true.
        get => TransactionType == "Business";
        set { if (value) TransactionType = "Business"; }
    }

    /// <summary>Whether this item is marked as Personal</summary>
    public bool IsPersonal
    {
        get => TransactionType == "Personal";
        set { if (value) TransactionType = "Personal"; }
    }

    /// <summary>Create from an order item</summary>
    public static SplitPreviewItemViewModel FromOrderItem(
        Guid itemId, 
        string productTitle, 
        int quantity, 
        decimal lineTotal,
        Guid? categoryId = null,
        string? categoryName = null,
        string? amazonCategory = null)
    {
        // Format description with quantity if > 1
        var description = quantity > 1 ? $"{productTitle} ({quantity}x)" : productTitle;

        // Truncate long descriptions
        if (description.Length > 80)
            description = description[..77] + "...";

        return new SplitPreviewItemViewModel
        {
            ItemId = itemId,
            Description = description,
            Amount = lineTotal,
            CategoryId = categoryId,
            CategoryName = categoryName,
            IsShipping = false,
            AmazonCategory = amazonCategory
        };
    }

    /// <summary>Create for shipping/tax</summary>
    public static SplitPreviewItemViewModel ForShipping(decimal shippingAmount, Guid? categoryId = null)
    {
        // Shipping rows have no ItemId. This, together with IsShipping, is how they are told apart
        // from order items.
        return new SplitPreviewItemViewModel
        {
            ItemId = null,
            Description = "Shipping & Handling",
            Amount = shippingAmount,
            CategoryId = categoryId,
            CategoryName = null,
            IsShipping = true
        };
    }
}
