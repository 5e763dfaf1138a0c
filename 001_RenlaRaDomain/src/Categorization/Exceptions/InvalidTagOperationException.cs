using System;
using RenlaRa.Domain.Exceptions;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Exceptions;

/// <summary>
/// Exception thrown when an operation on a tag is invalid.
/// </summary>
public class InvalidTagOperationException : DomainException
{
    /// <summary>
    /// Gets the tag ID involved in the invalid operation.
    /// </summary>
    public TagId TagId { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidTagOperationException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    public InvalidTagOperationException(string message)
        : base(message, "INVALID_TAG_OPERATION")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidTagOperationException"/> class.
    /// </summary>
    /// <param name="tagId">The tag ID involved.</param>
    /// <param name="message">The error message.</param>
    public InvalidTagOperationException(TagId tagId, string message)
        : base(message, "INVALID_TAG_OPERATION")
    {
        // Only this constructor sets TagId. An exception built from a message alone leaves TagId
        // at its default value, so handlers cannot count on it naming a tag. Both constructors
        // share the INVALID_TAG_OPERATION code, so that code alone does not show whether a tag was
        // recorded.
        TagId = tagId;
    }
}
