/*
 * Suggests a single payee for a raw name. It first asks the payee repository for a match. If there
 * is none, it falls back to a search on the normalized name and keeps the first hit. It then
 * resolves the default category's name and maps the result into a suggestion DTO, or returns null.
 */
using MediatR;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Queries.FindMatchingPayee;

public class FindMatchingPayeeQueryHandler : IRequestHandler<FindMatchingPayeeQuery, PayeeSuggestionDto?>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ICategoryRepository _categoryRepository;

    public FindMatchingPayeeQueryHandler(IPayeeMasterRepository payeeRepository, ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<PayeeSuggestionDto?> Handle(FindMatchingPayeeQuery query, CancellationToken cancellationToken)
    {
        // Blank or whitespace-only input returns null before any repository call is made.
        if (string.IsNullOrWhiteSpace(query.RawPayeeName))
        {
            return null;
        }

        var payee = await _payeeRepository.FindMatchingAsync(query.RawPayeeName, cancellationToken);

        if (payee is null)
        {
            // The fallback normalizes the raw name with the domain's own rule and passes 1 as the
            // search limit argument. The first result, or null when the list is empty, becomes the
            // candidate.
            var normalizedName = PayeeMaster.NormalizeName(query.RawPayeeName);
            var searchResults = await _payeeRepository.SearchAsync(normalizedName, 1, cancellationToken);
            payee = searchResults.FirstOrDefault();
        }

        if (payee is null)
        {
            return null;
        }

        string? categoryName = null;
        if (payee.DefaultCategoryId is not null)
        {
            // A category id that no longer resolves leaves the name null instead of failing the
            // whole suggestion.
            var category = await _categoryRepository.GetByIdAsync(payee.DefaultCategoryId, cancellationToken);
            categoryName = category?.Name;
        }

        return new PayeeSuggestionDto
        {
            Id = payee.Id.Value,
            Name = payee.Name,
            DefaultCategoryId = payee.DefaultCategoryId?.Value,
            DefaultCategoryName = categoryName,
            DefaultBusinessType = payee.DefaultBusinessType.ToString(),
            UsageCount = payee.UsageCount
        };
    }
}
