/*
 * Declares a parameterless query for the active bank connections and the DTO that carries each
 * connection's institution, provider, status, sync details and linked accounts.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Carries no parameters, so the handler alone decides which connections count as active.
/// </summary>
public record GetActiveBankConnectionsQuery : IQuery<IReadOnlyList<BankConnectionDto>>;

public record BankConnectionDto
{
    public Guid Id { get; init; }
    public string InstitutionName { get; init; } = string.Empty;
    public string InstitutionId { get; init; } = string.Empty;
    public string Provider { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public DateTime? LastSyncDate { get; init; }
    public string? LastError { get; init; }
    public string? AccessTokenEncrypted { get; init; }
    /// <summary>
    /// Defaults to an empty list when not set.
    /// </summary>
    public IReadOnlyList<LinkedBankAccountDto> LinkedAccounts { get; init; } = [];
}
