/*
 * Request record for listing payees, with an optional search term and a hidden-payee switch.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Application.Payees.Queries.GetAllPayees;

public record GetAllPayeesQuery(
    string? SearchTerm = null,
    bool IncludeHidden = false
) : IQuery<IReadOnlyList<PayeeMasterDto>>;
