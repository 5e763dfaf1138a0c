using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Represents a tag for classifying transactions across categories.
/// Unlike categories, tags can be applied to multiple transactions independently.
/// </summary>
public class Tag : AggregateRoot<TagId>
{
    public string Name { get; private set; }
    public string? Color { get; private set; }
    public string? Icon { get; private set; }
    public bool IsHidden { get; private set; }

    /// <summary>
    /// Parameterless constructor leaves Name unset; only the public constructor applies the name
    /// guards.
    /// </summary>
    private Tag() : base() { }

    public Tag(TagId id, string name) : base(id)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 50, nameof(name));

        // The length check runs on the raw name, so " Food " with surrounding spaces counts all
        // its characters even though only the trimmed "Food" is stored.
        Name = NormalizeName(name);
        IsHidden = false;
    }

    /// <summary>
    /// Factory method to create a new tag with a generated ID.
    /// </summary>
    public static Tag Create(string name) => new(TagId.New(), name);

    /// <summary>
    /// Factory method with optional appearance properties.
    /// </summary>
    public static Tag Create(string name, string? color, string? icon) => new(TagId.New(), name)
    {
        Color = color,
        Icon = icon
    };

    /// <summary>
    /// Renames the tag.
    /// </summary>
    public void Rename(string newName)
    {
        Guard.NotNullOrWhiteSpace(newName, nameof(newName));
        Guard.MaxLength(newName, 50, nameof(newName));

        // Comparison uses the trimmed form, so renaming "Food" to " Food " changes nothing and
        // leaves the version untouched.
        var normalizedName = NormalizeName(newName);

        // No-op optimisation
        if (Name == normalizedName)
            return;

        Name = normalizedName;
        // Version only moves when a value actually changes, keeping no-op calls invisible to
        // concurrency checks.
        IncrementVersion();
    }

    /// <summary>
    /// Updates the tag's appearance.
    /// </summary>
    public void SetAppearance(string? color, string? icon)
    {
        // No-op optimisation
        if (Color == color && Icon == icon)
            return;

        Color = color;
        Icon = icon;
        IncrementVersion();
    }

    /// <summary>
    /// Hides the tag from selection lists.
    /// </summary>
    public void Hide()
    {
        // No-op optimisation
        if (IsHidden)
            return;

        IsHidden = true;
        IncrementVersion();
    }

    /// <summary>
    /// Shows the tag in selection lists.
    /// </summary>
    public void Show()
    {
        // No-op optimisation
        if (!IsHidden)
            return;

        IsHidden = false;
        IncrementVersion();
    }

    /// <summary>
    /// Trimming is the only normalisation; casing is kept, so "food" and "Food" are distinct names.
    /// </summary>
    private static string NormalizeName(string name) => name.Trim();
}
