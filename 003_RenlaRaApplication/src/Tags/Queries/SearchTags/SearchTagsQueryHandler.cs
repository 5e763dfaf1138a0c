/*
 * Returns up to Limit tags for a search term as TagDto objects, or an empty list when the term is
 * blank. The repository does the matching.
 */
using MediatR;
using RenlaRa.Application.Tags.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tags.Queries.SearchTags;

/// <summary>
/// Handler for SearchTagsQuery.
/// </summary>
public class SearchTagsQueryHandler : IRequestHandler<SearchTagsQuery, IReadOnlyList<TagDto>>
{
    private readonly ITagRepository _tagRepository;

    public SearchTagsQueryHandler(ITagRepository tagRepository)
    {
        _tagRepository = tagRepository;
    }

    public async Task<IReadOnlyList<TagDto>> Handle(
        SearchTagsQuery query,
        CancellationToken cancellationToken)
    {
        // A null, empty or whitespace-only term returns at once, without calling the repository.
        if (string.IsNullOrWhiteSpace(query.SearchTerm))
            return Array.Empty<TagDto>();

        var tags = await _tagRepository.SearchAsync(query.SearchTerm, cancellationToken);

        // Take applies the limit to the repository's sequence as it arrives, and nothing is sorted
        // here. With the default Limit of 10 and 25 matches, only the first 10 are mapped.
        return tags
            .Take(query.Limit)
            .Select(t => new TagDto
            {
                Id = t.Id.Value,
                Name = t.Name,
                Color = t.Color,
                Icon = t.Icon,
                IsHidden = t.IsHidden,
                UsageCount = 0,
                CreatedAt = t.CreatedAt
            })
            .ToList();
    }
}
