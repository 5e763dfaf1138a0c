/*
 * Loads one payee by its Guid, wrapped as a PayeeId, and maps it to the full payee DTO. The DTO
 * includes the default category's name and full path, and an unknown id yields null.
 */
using MediatR;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Queries.GetPayeeMasterById;
public class GetPayeeMasterByIdQueryHandler : IRequestHandler<GetPayeeMasterByIdQuery, PayeeMasterDto?>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetPayeeMasterByIdQueryHandler(IPayeeMasterRepository payeeRepository, ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<PayeeMasterDto?> Handle(GetPayeeMasterByIdQuery query, CancellationToken cancellationToken)
    {
        var payeeId = new PayeeId(query.Id);
        var payee = await _payeeRepository.GetByIdAsync(payeeId, cancellationToken);

        // No payee means a null result rather than an exception, which matches the handler's
        // nullable return type.
        if (payee is null)
        {
            return null;
        }

        string? categoryName = null;
        string? categoryFullPath = null;
        // Name and full path are set together only when the category resolves. A dangling category
        // id leaves both null while DefaultCategoryId still carries the raw id.
        if (payee.DefaultCategoryId is not null)
        {
            var category = await _categoryRepository.GetByIdAsync(payee.DefaultCategoryId, cancellationToken);
            if (category is not null)
            {
                categoryName = category.Name;
                categoryFullPath = category.GetFullPath();
            }
        }

        // DefaultBusinessType is sent as the enum's name string, not its numeric value.
        return new PayeeMasterDto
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
        };
    }
}
