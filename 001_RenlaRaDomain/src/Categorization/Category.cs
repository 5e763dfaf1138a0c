using System;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Categorization.Events;
using RenlaRa.Domain.Categorization.Exceptions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Aggregate root representing a category in the category taxonomy.
/// Categories are hierarchical and used to classify transactions.
/// System categories cannot be deleted by the user.
/// </summary>
public class Category : AggregateRoot<CategoryId>
{
    /// <summary>
    /// Holds the last computed path; every change to Name or ParentId must reset it to null, or
    /// GetFullPath returns a stale path.
    /// </summary>
    private string? _cachedFullPath;

    /// <summary>
    /// Display name for the category.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Parent category ID for hierarchy. Null for root categories.
    /// </summary>
    public CategoryId? ParentId { get; private set; }

    /// <summary>
    /// Category type determining valid transaction types.
    /// </summary>
    public CategoryType Type { get; private set; }

    /// <summary>
    /// What this category can be applied to.
    /// </summary>
    public CategoryUsageType UsageType { get; private set; }

    /// <summary>
    /// Accounting relevance reference (if applicable).
    /// </summary>
    public TaxCategoryId? TaxCategoryId { get; private set; }

    /// <summary>
    /// Icon identifier for display.
    /// </summary>
    public string? Icon { get; private set; }

    /// <summary>
    /// Color code for display (hex, e.g., "#FF5733").
    /// </summary>
    public string? Color { get; private set; }

    /// <summary>
    /// Whether this is a system category (cannot be deleted).
    /// </summary>
    public bool IsSystem { get; private set; }

    /// <summary>
    /// Whether this category is hidden from UI.
    /// </summary>
    public bool IsHidden { get; private set; }

    /// <summary>
    /// Display order for sorting.
    /// </summary>
    public int DisplayOrder { get; private set; }

    /// <summary>
    /// Percentage of amount eligible for deduction/credit under applicable tax rules.
    /// Default is 100 (fully deductible).
    /// </summary>
    public decimal DeductiblePercent { get; private set; } = 100m;

    /// <summary>
    /// Optional delegate that resolves a parent category's name by ID.
    /// Used by GetFullPath to build hierarchy paths without repository access.
    /// Set by persistence/enrichment layers.
    /// </summary>
    internal Func<CategoryId, string?>? ParentNameResolver { get; set; }

    /// <summary>
    /// Parameterless constructor for materialization; it runs no guards and raises no creation
    /// event.
    /// </summary>
    private Category()
        : base()
    {
    }

    /// <summary>
    /// Creates a new Category instance.
    /// </summary>
    public Category(
        CategoryId id,
        string name,
        CategoryType type,
        CategoryUsageType usageType = CategoryUsageType.Either,
        CategoryId? parentId = null,
        bool isSystem = false)
        : base(id)
    {
        // Names must be non-blank and at most 100 characters; Rename enforces the same rule.
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 100, nameof(name));

        Name = name;
        Type = type;
        UsageType = usageType;
        ParentId = parentId;
        IsSystem = isSystem;
        IsHidden = false;

        // Raised after all properties are assigned, so the event carries the final values.
        AddDomainEvent(new CategoryCreatedEvent(Id, Name, Type, UsageType, ParentId));
    }

    /// <summary>
    /// Creates a root category (no parent).
    /// </summary>
    public static Category CreateRoot(string name, CategoryType type, CategoryUsageType usageType = CategoryUsageType.Either)
    {
        // Root categories are never system categories; use CreateSystem for those.
        return new Category(CategoryId.New(), name, type, usageType, null, false);
    }

    /// <summary>
    /// Creates a child category.
    /// </summary>
    public static Category CreateChild(string name, CategoryId parentId, CategoryType type, CategoryUsageType usageType = CategoryUsageType.Either)
    {
        Guard.NotNull(parentId, nameof(parentId));
        // An empty parent ID would make the category look like a child of nothing, so it is
        // rejected here rather than stored.
        Guard.Require(!parentId.IsEmpty, "Parent ID cannot be empty.");

        return new Category(CategoryId.New(), name, type, usageType, parentId, false);
    }

    /// <summary>
    /// Creates a system category.
    /// </summary>
    public static Category CreateSystem(string name, CategoryType type, CategoryUsageType usageType = CategoryUsageType.Either, CategoryId? parentId = null)
    {
        return new Category(CategoryId.New(), name, type, usageType, parentId, true);
    }

    /// <summary>
    /// Renames the category.
    /// </summary>
    public void Rename(string newName)
    {
        Guard.NotNullOrWhiteSpace(newName, nameof(newName));
        Guard.MaxLength(newName, 100, nameof(newName));

        // Renaming to the same name is a no-op: no version bump and no event.
        if (Name == newName)
        {
            return;
        }

        var oldName = Name;
        Name = newName;
        // The cached path embeds the old name and must be dropped before anyone reads it again.
        _cachedFullPath = null;
        IncrementVersion();

        AddDomainEvent(new CategoryRenamedEvent(Id, oldName, newName));
    }

    /// <summary>
    /// Moves the category to a new parent (or to root if newParentId is null).
    /// </summary>
    public void Move(CategoryId? newParentId)
    {
        // Only direct self-parenting is caught here; deeper cycles need IsAncestorOf with the full
        // hierarchy.
        if (newParentId != null && newParentId == Id)
        {
            throw new InvalidCategoryOperationException(Id, "Move", "A category cannot be its own parent.");
        }

        if (ParentId == newParentId)
        {
            return;
        }

        var oldParentId = ParentId;
        // The old path must be read before ParentId changes, since GetFullPath uses the cache or
        // the current parent.
        var oldPath = GetFullPath();
        ParentId = newParentId;
        _cachedFullPath = null;
        IncrementVersion();

        // With the cache cleared, this call resolves the path again against the new parent.
        AddDomainEvent(new CategoryMovedEvent(Id, oldParentId, newParentId, oldPath, GetFullPath()));
    }

    /// <summary>
    /// Hides the category from UI.
    /// </summary>
    public void Hide()
    {
        if (IsHidden) return;

        IsHidden = true;
        IncrementVersion();
        AddDomainEvent(new CategoryHiddenChangedEvent(Id, true));
    }

    /// <summary>
    /// Shows the category in UI.
    /// </summary>
    public void Show()
    {
        if (!IsHidden) return;

        IsHidden = false;
        IncrementVersion();
        AddDomainEvent(new CategoryHiddenChangedEvent(Id, false));
    }

    /// <summary>
    /// Sets accounting relevance reference for this category.
    /// </summary>
    public void SetTaxCategory(TaxCategoryId? taxCategoryId)
    {
        // Both null counts as equal, so clearing an unset mapping is a no-op.
        if (TaxCategoryId == taxCategoryId) return;

        var oldTaxCategoryId = TaxCategoryId;
        TaxCategoryId = taxCategoryId;
        IncrementVersion();

        AddDomainEvent(new CategoryTaxMappingChangedEvent(Id, oldTaxCategoryId, taxCategoryId));
    }

    /// <summary>
    /// Sets the deductible percentage of amount for tax/reimbursement calculations.
    /// </summary>
    public void SetDeductiblePercent(decimal percent)
    {
        // Bounds are inclusive: 0 and 100 are accepted, while 100.01 or -0.5 throws.
        if (percent < 0m || percent > 100m)
        {
            throw new ArgumentOutOfRangeException(nameof(percent), "Deductible percent must be between 0 and 100.");
        }

        if (DeductiblePercent == percent) return;

        // Unlike the other setters, this change raises no domain event.
        DeductiblePercent = percent;
        IncrementVersion();
    }

    /// <summary>
    /// Sets icon and color appearance.
    /// </summary>
    public void SetAppearance(string? icon, string? color)
    {
        // An event is raised only when icon or color actually differ.
        if (Icon == icon && Color == color) return;

        Icon = icon;
        Color = color;
        IncrementVersion();

        AddDomainEvent(new CategoryAppearanceUpdatedEvent(Id, icon, color));
    }

    /// <summary>
    /// Sets display order.
    /// </summary>
    public void SetDisplayOrder(int order)
    {
        if (DisplayOrder == order) return;
        
        DisplayOrder = order;
        IncrementVersion();
    }

    /// <summary>
    /// Sets usage type (what this category can be applied to).
    /// </summary>
    public void SetUsageType(CategoryUsageType usageType)
    {
        if (UsageType == usageType) return;

        UsageType = usageType;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the category type.
    /// </summary>
    public void SetType(CategoryType newType)
    {
        if (Type == newType) return;

        Type = newType;
        IncrementVersion();
    }

    /// <summary>
    /// Validates that the category can be deleted.
    /// </summary>
    public void ValidateCanDelete()
    {
        if (IsSystem)
        {
            throw InvalidCategoryOperationException.CannotDeleteSystemCategory(Id);
        }
    }

    /// <summary>
    /// Checks if this is a root category.
    /// </summary>
    public bool IsRoot => ParentId == null;

    /// <summary>
    /// Returns the hierarchical path of this category (e.g., "Parent:Child:Grandchild").
    /// Uses ':' as the hierarchy separator. The result is cached until the parent or category changes.
    /// </summary>
    public string GetFullPath()
    {
        // A cached value is returned even if ParentNameResolver was set after caching.
        if (_cachedFullPath != null) return _cachedFullPath;

        // Without a resolver, a child's path is just its own name, and that value is cached until
        // the next reset.
        if (ParentId == null || ParentNameResolver == null)
        {
            _cachedFullPath = Name;
            return _cachedFullPath;
        }

        // Only the direct parent's name is prefixed. For parent "Food" and name "Coffee" the path
        // is "Food:Coffee", whatever lies above Food.
        var parentName = ParentNameResolver(ParentId);
        // An unknown parent falls back to the bare name, and that result is cached as well.
        _cachedFullPath = parentName != null ? $"{parentName}:{Name}" : Name;
        return _cachedFullPath;
    }

    /// <summary>
    /// Computes the full hierarchical path from a known parent path without calling the resolver.
    /// Useful when the full path of the parent is already known (e.g., from BFS queue).
    /// Assigns the result to the cache.
    /// </summary>
    public string ComputeFullPath(string parentFullPath)
    {
        // An empty parent path returns the bare name without updating the cache.
        if (string.IsNullOrEmpty(parentFullPath))
        {
            return Name;
        }

        // With parent path "Home:Utilities" and name "Water", this gives "Home:Utilities:Water"
        // and overwrites the cache.
        _cachedFullPath = $"{parentFullPath}:{Name}";
        return _cachedFullPath;
    }

    /// <summary>
    /// Sets the internal cached full path.
    /// Used by projection layers that need to preserve already-resolved paths.
    /// </summary>
    internal void SetCachedFullPath(string fullPath)
    {
        // The value is stored as given, with no check against Name or ParentId.
        _cachedFullPath = fullPath;
    }

    /// <summary>
    /// Checks if this category is an ancestor of another (by traversing up the chain).
    /// Pass a function that returns parent ID for any category ID.
    /// </summary>
    public bool IsAncestorOf(CategoryId categoryId, Func<CategoryId, CategoryId?> ancestorChecker)
    {
        // The walk starts at the parent of categoryId, so a category is not its own ancestor.
        var currentId = ancestorChecker(categoryId);
        while (currentId != null)
        {
            // The walk has no cycle guard; a cyclic parent map would loop forever.
            if (currentId == Id)
            {
                return true;
            }
            currentId = ancestorChecker(currentId);
        }
        return false;
    }
}
