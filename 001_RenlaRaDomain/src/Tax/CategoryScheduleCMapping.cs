using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Tax;

/// <summary>
/// Represents a user's custom mapping from a category to a Schedule C line.
/// Aggregate root for Schedule C mapping persistence.
/// </summary>
public class CategoryScheduleCMapping : AggregateRoot<CategoryScheduleCMappingId>
{
    /// <summary>
    /// Category identifier (references Category entity).
    /// </summary>
    public CategoryId CategoryId { get; private set; }

    /// <summary>
    /// Schedule C line this category maps to.
    /// </summary>
    public ScheduleCLine ScheduleCLine { get; private set; }

    /// <summary>
    /// Optional user notes explaining this mapping.
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Indicates whether this is a user override (true) or was auto-populated from IRS mapping (false).
    /// </summary>
    public bool IsUserDefined { get; private set; }

    // EF Core constructor
    private CategoryScheduleCMapping() { }

    /// <summary>
    /// Creates a new category Schedule C mapping.
    /// </summary>
    public static CategoryScheduleCMapping Create(
        CategoryId categoryId,
        ScheduleCLine scheduleCLine,
        bool isUserDefined = true,
        string? notes = null)
    {
        // Only the category is null-checked; the Schedule C line is an enum and takes any value,
        // including undefined ones.
        Guard.NotNull(categoryId, nameof(categoryId));
        
        var mapping = new CategoryScheduleCMapping
        {
            Id = CategoryScheduleCMappingId.New(),
            CategoryId = categoryId,
            ScheduleCLine = scheduleCLine,
            IsUserDefined = isUserDefined,
            Notes = notes
        };

        // Create never calls IncrementVersion, so a new mapping starts at the base version.
        return mapping;
    }

    /// <summary>
    /// Updates this mapping with new Schedule C line and notes.
    /// </summary>
    public void UpdateMapping(ScheduleCLine newLine, string? notes = null)
    {
        // Changing the line always turns the mapping into a user override, even when the caller
        // passes the same line again.
        ScheduleCLine = newLine;
        // Notes are replaced, not merged; omitting the argument clears any existing notes.
        Notes = notes;
        IsUserDefined = true;
        IncrementVersion();
    }

    /// <summary>
    /// Marks this mapping as user-defined (overriding IRS suggestions).
    /// </summary>
    public void MarkAsUserDefined()
    {
        // This always bumps the version, even when the mapping is already user-defined.
        IsUserDefined = true;
        IncrementVersion();
    }
}
