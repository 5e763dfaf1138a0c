namespace RenlaRa.Application.Tags.DTOs;

/// <summary>
/// A tag as lists and pickers show it.
/// </summary>
public record TagDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Color { get; init; }
    public string? Icon { get; init; }
    public bool IsHidden { get; init; }
    public int UsageCount { get; init; }
    public DateTime CreatedAt { get; init; }
}

/// <summary>
/// The fields of a new tag.
/// </summary>
public record CreateTagRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Color { get; init; }
    public string? Icon { get; init; }
}

/// <summary>
/// The fields to change on a tag; a null field is left as it is.
/// </summary>
public record UpdateTagRequest
{
    public string? Name { get; init; }
    public string? Color { get; init; }
    public string? Icon { get; init; }
}
