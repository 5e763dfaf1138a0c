/*
 * A row view model for one payee. It copies each field from a PayeeMasterDto and derives display
 * strings from those fields, and ToDto builds a new DTO from the same stored fields. IsSelected is
 * the only mutable state that sends change notices; everything else is fixed at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Desktop.ViewModels.Payees;

public partial class PayeeItemViewModel : ObservableObject
{
    public Guid Id { get; }
    public string Name { get; }
    public string NormalizedName { get; }
    public Guid? DefaultCategoryId { get; }
    public string? DefaultCategoryName { get; }
    public string? DefaultCategoryFullPath { get; }
    /// <summary>
    /// This falls back only when the full path is null, while HasCategory tests the id, so the two
    /// are worked out independently.
    /// </summary>
    public string CategoryDisplay => DefaultCategoryFullPath ?? "Uncategorized";
    public bool HasCategory => DefaultCategoryId.HasValue;
    public string DefaultBusinessType { get; }
    /// <summary>
    /// Any value other than exactly "Business", including null or a different casing, displays as
    /// "Personal".
    /// </summary>
    public string BusinessTypeDisplay =>
        DefaultBusinessType == "Business" ? "Business" : "Personal";
    public bool IsBusiness => DefaultBusinessType == "Business";
    public bool IsHidden { get; }
    public int UsageCount { get; }
    public DateTime? LastUsedAt { get; }
    /// <summary>
    /// Shows the date only, in local time, unlike the editor's format, which includes the time.
    /// </summary>
    public string LastUsedDisplay => LastUsedAt.HasValue
        ? LastUsedAt.Value.ToLocalTime().ToString("MMM d, yyyy")
        : "Never";
    public DateTime CreatedAt { get; }

    [ObservableProperty]
    private bool _isSelected;

    public PayeeItemViewModel(PayeeMasterDto dto)
    {
        Id = dto.Id;
        Name = dto.Name;
        NormalizedName = dto.NormalizedName;
        DefaultCategoryId = dto.DefaultCategoryId;
        DefaultCategoryName = dto.DefaultCategoryName;
        DefaultCategoryFullPath = dto.DefaultCategoryFullPath;
        DefaultBusinessType = dto.DefaultBusinessType;
        IsHidden = dto.IsHidden;
        UsageCount = dto.UsageCount;
        LastUsedAt = dto.LastUsedAt;
        CreatedAt = dto.CreatedAt;
    }

    /// <summary>
    /// Copies the stored fields only; the derived display properties and IsSelected are not carried
    /// over.
    /// </summary>
    public PayeeMasterDto ToDto() => new()
    {
        Id = Id,
        Name = Name,
        NormalizedName = NormalizedName,
        DefaultCategoryId = DefaultCategoryId,
        DefaultCategoryName = DefaultCategoryName,
        DefaultCategoryFullPath = DefaultCategoryFullPath,
        DefaultBusinessType = DefaultBusinessType,
        IsHidden = IsHidden,
        UsageCount = UsageCount,
        LastUsedAt = LastUsedAt,
        CreatedAt = CreatedAt
    };
}
