using RenlaRa.Application.Common;
using RenlaRa.Application.Tags.DTOs;

namespace RenlaRa.Application.Tags.Queries.GetAllTags;

/// <summary>
/// Query to get all tags.
/// </summary>
public record GetAllTagsQuery(bool IncludeHidden = false) : IQuery<IReadOnlyList<TagDto>>;
