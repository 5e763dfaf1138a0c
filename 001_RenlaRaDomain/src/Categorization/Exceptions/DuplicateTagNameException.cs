using System;
using RenlaRa.Domain.Exceptions;
namespace RenlaRa.Domain.Categorization.Exceptions;

/// <summary>
/// Exception thrown when a duplicate tag name exists.
/// </summary>
public class DuplicateTagNameException : DomainException
{
    /// <summary>
    /// Gets the duplicate tag name.
    /// </summary>
    public string TagName { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DuplicateTagNameException"/> class.
    /// </summary>
    /// <param name="tagName">The duplicate tag name.</param>
    public DuplicateTagNameException(string tagName)
        : base($"A tag with the name '{tagName}' already exists.", "DUPLICATE_TAG_NAME")
    {
        // The name is also kept apart from the message, so callers can read the offending name
        // directly instead of parsing the formatted message text.
        TagName = tagName;
    }
}
