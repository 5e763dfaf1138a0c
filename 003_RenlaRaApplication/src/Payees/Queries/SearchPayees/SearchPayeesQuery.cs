/*
 * Answers payee searches by passing the term and limit to the payee repository and mapping each
 * payee it returns to a suggestion DTO. Payees that have a default category get that category's
 * name through a second repository, and the results keep the order the payee repository returned.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Queries.SearchPayees;

public record SearchPayeesQuery(string SearchTerm, int Limit = 20) : IQuery<IReadOnlyList<PayeeSuggestionDto>>;

public class SearchPayeesQueryHandler : IRequestHandler<SearchPayeesQuery, IReadOnlyList<PayeeSuggestionDto>>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ICategoryRepository _categoryRepository;

    public SearchPayeesQueryHandler(
        IPayeeMasterRepository payeeRepository,
        ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<PayeeSuggestionDto>> Handle(
        SearchPayeesQuery query,
        CancellationToken cancellationToken)
    {
        // A null, empty or whitespace-only term returns an empty array, so neither repository is
        // called.
        if (string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            return Array.Empty<PayeeSuggestionDto>();
        }

        // The limit is passed through unchanged, and the default of 20 applies only when the
        // caller omits it.
        var payees = await _payeeRepository.SearchAsync(
            query.SearchTerm,
            query.Limit,
            cancellationToken);

        var results = new List<PayeeSuggestionDto>();

        foreach (var payee in payees)
        {
            string? categoryName = null;
            if (payee.DefaultCategoryId is not null)
            {
                // Lookups are awaited one at a time inside the loop, so ten payees with defaults
                // mean ten sequential category calls.
                var category = await _categoryRepository.GetByIdAsync(
                    payee.DefaultCategoryId,
                    cancellationToken);
                // If the category id no longer resolves, the name stays null while
                // DefaultCategoryId is still filled in.
                categoryName = category?.Name;
            }

            results.Add(new PayeeSuggestionDto
            {
                Id = payee.Id.Value,
                Name = payee.Name,
                DefaultCategoryId = payee.DefaultCategoryId?.Value,
                DefaultCategoryName = categoryName,
                DefaultBusinessType = payee.DefaultBusinessType.ToString(),
                UsageCount = payee.UsageCount
            });
        }

        return results;
    }
}
