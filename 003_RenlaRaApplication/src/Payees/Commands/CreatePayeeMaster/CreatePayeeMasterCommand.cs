/*
 * Creates a payee by name with optional defaults and yields the payee's Guid.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.CreatePayeeMaster;

public record CreatePayeeMasterCommand(
    string Name,
    Guid? DefaultCategoryId = null,
    BusinessType DefaultBusinessType = default
) : ICommand<Guid>;
