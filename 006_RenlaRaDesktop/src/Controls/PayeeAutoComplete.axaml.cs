using System;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Payee suggestion with contextual metadata used to auto-fill dependent fields.
/// </summary>
public class PayeeSuggestion
{
    /// <summary>
    /// Defaults to an empty string rather than null, so an instance built without a name still
    /// yields a non-null Name; callers can read it without a null check, though it may be empty.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>Payee master record id.</summary>
    public Guid? PayeeMasterId { get; init; }

    /// <summary>Id of the payee's default category, when one exists.</summary>
    public Guid? DefaultCategoryId { get; init; }

    /// <summary>Category display name used when no id is available.</summary>
    public string? DefaultCategory { get; init; }

    /// <summary>Business type code of the payee's default category.</summary>
    public string? DefaultBusinessType { get; init; }

    /// <summary>Date of the most recent use.</summary>
    public DateTime LastUsedDate { get; init; }

    /// <summary>How many times this payee has been used.</summary>
    public int UseCount { get; init; }

    /// <summary>True when the payee has a default category by id or by name.</summary>
    public bool HasDefaultCategory => DefaultCategoryId != null
                                      || !string.IsNullOrEmpty(DefaultCategory);
}
