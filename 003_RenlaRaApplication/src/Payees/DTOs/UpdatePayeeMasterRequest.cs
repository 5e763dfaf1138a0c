/*
 * Every field is optional and null means "leave unchanged", while a Guid.Empty DefaultCategoryId
 * clears the category.
 */
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.DTOs;

public record UpdatePayeeMasterRequest
{
    public string? Name { get; init; }
    public Guid? DefaultCategoryId { get; init; }
    public BusinessType? DefaultBusinessType { get; init; }
    public bool? IsHidden { get; init; }
}
