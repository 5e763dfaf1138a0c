using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categories.Queries.GetTransactionsForReassignment;

/// <summary>
/// Every filter left null is skipped. Limit only caps the returned rows; the total count is taken
/// before it, so a client can tell the list was cut short.
/// </summary>
public record GetTransactionsForReassignmentQuery(
    Guid? FromCategoryId = null,
    string? PayeeSearch = null,
    Guid? AccountId = null,
    DateOnly? StartDate = null,
    DateOnly? EndDate = null,
    int Limit = 500,
    // Normalized payee name for grouped (by-payee) reassignment. When supplied, replaces
    // the substring PayeeSearch match with an exact match against the normalized payee
    // name.
    string? NormalizedPayeeName = null) : IQuery<TransactionsForReassignmentDto>;
