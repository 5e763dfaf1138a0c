/*
 * Returns the repository's most-used payees as suggestion DTOs, capped by the query's limit. The
 * order is the one the repository returns. Each entry carries its default category's name when
 * that category resolves.
 */
using MediatR;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Queries.GetMostUsedPayees;

public class GetMostUsedPayeesQueryHandler : IRequestHandler<GetMostUsedPayeesQuery, IReadOnlyList<PayeeSuggestionDto>>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetMostUsedPayeesQueryHandler(IPayeeMasterRepository payeeRepository, ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<PayeeSuggestionDto>> Handle(GetMostUsedPayeesQuery query, CancellationToken cancellationToken)
    {
        // The limit goes to the repository unchanged, and zero or negative values are not checked
        // here.
        var payees = await _payeeRepository.GetMostUsedAsync(query.Limit, cancellationToken);

        var results = new List<PayeeSuggestionDto>();
        foreach (var payee in payees)
        {
            string? categoryName = null;
            if (payee.DefaultCategoryId is not null)
            {
                // There is no cache, so each payee with a category costs one GetByIdAsync call,
                // even when several payees share that category.
                var category = await _categoryRepository.GetByIdAsync(payee.DefaultCategoryId, cancellationToken);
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
