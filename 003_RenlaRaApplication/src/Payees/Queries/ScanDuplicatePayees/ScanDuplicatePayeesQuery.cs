/*
 * Declares a parameterless request whose answer is a read-only list of payee duplicate groups.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Application.Payees.Queries.ScanDuplicatePayees;

public record ScanDuplicatePayeesQuery : IQuery<IReadOnlyList<PayeeDuplicateGroupDto>>;
