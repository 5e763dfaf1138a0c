/*
 * Request record asking for a single payee's full details by its Guid.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Queries.GetPayeeMasterById;
public record GetPayeeMasterByIdQuery(Guid Id) : IQuery<PayeeMasterDto>;
