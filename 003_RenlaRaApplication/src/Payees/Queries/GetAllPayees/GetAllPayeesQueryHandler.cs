/*
 * Lists payees as DTOs sorted by name. A non-blank search term selects a capped search. Otherwise
 * IncludeHidden chooses between all payees and only the visible ones. Hidden payees are filtered
 * in memory only on the search path. Category names and full paths are looked up once per distinct
 * category id.
 */
using MediatR;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Queries.GetAllPayees;

public class GetAllPayeesQueryHandler : IRequestHandler<GetAllPayeesQuery, IReadOnlyList<PayeeMasterDto>>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetAllPayeesQueryHandler(IPayeeMasterRepository payeeRepository, ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<PayeeMasterDto>> Handle(GetAllPayeesQuery query, CancellationToken cancellationToken)
    {
        IEnumerable<PayeeMaster> payees;

        // A non-blank term takes priority over IncludeHidden, and the search is passed 1000 as its
        // limit argument.
        if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            payees = await _payeeRepository.SearchAsync(query.SearchTerm, 1000, cancellationToken);
        }
        else if (query.IncludeHidden)
        {
            payees = await _payeeRepository.GetAllAsync(cancellationToken);
        }
        else
        {
            payees = await _payeeRepository.GetVisibleAsync(cancellationToken);
        }

        // Without a term, GetVisibleAsync has already excluded hidden payees, so only search
        // results need this filter. When IncludeHidden is true, nothing is removed.
        if (!query.IncludeHidden && !string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            payees = payees.Where(p => !p.IsHidden);
        }

        var results = new List<PayeeMasterDto>();
        // The value is nullable, so a category id that did not resolve is cached as null and never
        // fetched again. For example, ten payees that share one category cost a single
        // GetByIdAsync call.
        var categoryCache = new Dictionary<Guid, (string Name, string FullPath)?>();

        foreach (var payee in payees.OrderBy(p => p.Name))
        {
            string? categoryName = null;
            string? categoryFullPath = null;

            if (payee.DefaultCategoryId is not null)
            {
                var categoryId = payee.DefaultCategoryId.Value;
                // TryGetValue returns true for a cached null, so an unresolved category is not
                // looked up a second time.
                if (!categoryCache.TryGetValue(categoryId, out var categoryInfo))
                {
                    var category = await _categoryRepository.GetByIdAsync(payee.DefaultCategoryId, cancellationToken);
                    categoryInfo = category is not null ? (category.Name, category.GetFullPath()) : null;
                    categoryCache[categoryId] = categoryInfo;
                }

                // Name and full path stay null when the cached entry is null, while
                // DefaultCategoryId still carries the id.
                if (categoryInfo.HasValue)
                {
                    categoryName = categoryInfo.Value.Name;
                    categoryFullPath = categoryInfo.Value.FullPath;
                }
            }

            results.Add(new PayeeMasterDto
            {
                Id = payee.Id.Value,
                Name = payee.Name,
                NormalizedName = payee.NormalizedName,
                DefaultCategoryId = payee.DefaultCategoryId?.Value,
                DefaultCategoryName = categoryName,
                DefaultCategoryFullPath = categoryFullPath,
                DefaultBusinessType = payee.DefaultBusinessType.ToString(),
                IsHidden = payee.IsHidden,
                UsageCount = payee.UsageCount,
                LastUsedAt = payee.LastUsedAt,
                CreatedAt = payee.CreatedAt
            });
        }

        return results;
    }
}
