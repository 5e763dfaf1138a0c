using System;
using RenlaRa.Domain.Exceptions;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Exceptions;

/// <summary>
/// Exception thrown when a tag is not found.
/// </summary>
public class TagNotFoundException : EntityNotFoundException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TagNotFoundException"/> class.
    /// </summary>
    /// <param name="tagId">The tag ID that was not found.</param>
    public TagNotFoundException(TagId tagId)
        : base("Tag", tagId)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TagNotFoundException"/> class.
    /// </summary>
    /// <param name="name">The tag name that was not found.</param>
    public TagNotFoundException(string name)
        : base("Tag", name)
    {
    }
}
