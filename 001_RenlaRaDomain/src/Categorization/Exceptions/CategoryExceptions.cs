/*
 * Defines the categorization errors as DomainException subclasses, plus a not-found type built on
 * EntityNotFoundException with the label "Category". Each DomainException subclass passes its
 * message and a fixed error code to the base. Callers either construct an exception directly or
 * use the static factories, which fill in the category id, an operation name ("Delete" or "Move")
 * and a fixed message. The optional properties stay null unless the chosen constructor sets them.
 */
using RenlaRa.Domain.Exceptions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization.Exceptions;

/// <summary>
/// Exception thrown when a category operation is invalid.
/// </summary>
public class InvalidCategoryOperationException : DomainException
{
    public CategoryId? CategoryId { get; }
    public string? OperationName { get; }

    public InvalidCategoryOperationException(string message) : base(message, "INVALID_CATEGORY_OPERATION")
    {
    }

    public InvalidCategoryOperationException(CategoryId categoryId, string message)
        : base(message, "INVALID_CATEGORY_OPERATION")
    {
        CategoryId = categoryId;
    }

    public InvalidCategoryOperationException(CategoryId categoryId, string operationName, string message)
        : base(message, "INVALID_CATEGORY_OPERATION")
    {
        CategoryId = categoryId;
        OperationName = operationName;
    }

    public static InvalidCategoryOperationException CannotDeleteSystemCategory(CategoryId categoryId) =>
        new(categoryId, "Delete", "Cannot delete a system category.");

    public static InvalidCategoryOperationException CannotDeleteCategoryWithTransactions(CategoryId categoryId) =>
        new(categoryId, "Delete", "Cannot delete a category that has associated transactions.");

    public static InvalidCategoryOperationException CircularHierarchyDetected(CategoryId categoryId) =>
        new(categoryId, "Move", "Moving this category would create a circular hierarchy.");

    /// <summary>
    /// Goes through the message-only constructor, so CategoryId and OperationName are both null and
    /// the name appears only inside the message text.
    /// </summary>
    public static InvalidCategoryOperationException DuplicateName(string name, CategoryId? parentId) =>
        new($"A category named '{name}' already exists at this level.");
}

/// <summary>
/// Exception thrown when a category is not found.
/// </summary>
public class CategoryNotFoundException : EntityNotFoundException
{
    public CategoryNotFoundException(CategoryId categoryId)
        : base("Category", categoryId)
    {
    }

    /// <summary>
    /// Identifies the missing category by its path text instead of a CategoryId.
    /// </summary>
    public CategoryNotFoundException(string path)
        : base("Category", path)
    {
    }
}

/// <summary>
/// Exception thrown when duplicate category names are used (same name at same level).
/// </summary>
public class DuplicateCategoryNameException : DomainException
{
    public string CategoryName { get; }
    public CategoryId? ParentId { get; }

    /// <summary>
    /// ParentId stays null when the argument is omitted. The error code here is
    /// "DUPLICATE_CATEGORY_NAME", not the code used by the
    /// InvalidCategoryOperationException.DuplicateName factory.
    /// </summary>
    public DuplicateCategoryNameException(string categoryName, CategoryId? parentId = null)
        : base($"A category with the name '{categoryName}' already exists at this level.", "DUPLICATE_CATEGORY_NAME")
    {
        CategoryName = categoryName;
        ParentId = parentId;
    }
}
