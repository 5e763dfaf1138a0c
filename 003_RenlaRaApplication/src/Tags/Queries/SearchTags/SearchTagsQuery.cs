using RenlaRa.Application.Common;
using RenlaRa.Application.Tags.DTOs;

namespace RenlaRa.Application.Tags.Queries.SearchTags;

/// <summary>
/// Query to search tags by name.
/// </summary>
public record SearchTagsQuery(string SearchTerm, int Limit = 10) : IQuery<IReadOnlyList<TagDto>>;
