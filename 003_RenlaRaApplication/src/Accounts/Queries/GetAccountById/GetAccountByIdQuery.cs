using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetAccountById;

/// <summary>
/// Query to get an account by its unique identifier
/// </summary>
public record GetAccountByIdQuery(Guid Id) : IQuery<AccountDto?>;
