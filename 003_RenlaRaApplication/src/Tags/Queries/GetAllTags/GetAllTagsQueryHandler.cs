/*
 * Loads tags from the repository, taking either all of them or only the visible ones according to
 * the query's IncludeHidden flag. It then sorts them by name and maps each one to a TagDto. The
 * handler keeps no state apart from the injected repository.
 */
using MediatR;
using RenlaRa.Application.Tags.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tags.Queries.GetAllTags;

/// <summary>
/// Handler for GetAllTagsQuery.
/// </summary>
public class GetAllTagsQueryHandler : IRequestHandler<GetAllTagsQuery, IReadOnlyList<TagDto>>
{
    private readonly ITagRepository _tagRepository;

    public GetAllTagsQueryHandler(ITagRepository tagRepository)
    {
        _tagRepository = tagRepository;
    }

    public async Task<IReadOnlyList<TagDto>> Handle(
        GetAllTagsQuery query,
        CancellationToken cancellationToken)
    {
        // IncludeHidden defaults to false in the query, so a plain request takes the
        // GetVisibleAsync branch.
        var tags = query.IncludeHidden
            ? await _tagRepository.GetAllAsync(cancellationToken)
            : await _tagRepository.GetVisibleAsync(cancellationToken);

        return tags
            .OrderBy(t => t.Name)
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
