/*
 * Returns the active bank connections, each with its linked accounts, as flat DTOs. The handler
 * asks the repository once for connections with their accounts already loaded, then maps each
 * domain object to a DTO: strongly typed IDs become their Guid values and the provider and status
 * enums become strings. Whether a linked account can be synced is worked out on the DTO rather
 * than stored.
 */
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using MediatR;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Query to get all active bank connections for account matching
/// </summary>
public record GetActiveBankConnectionsQuery : IRequest<IReadOnlyList<BankConnectionDto>>;

/// <summary>
/// DTO for bank connection information
/// </summary>
public record BankConnectionDto
{
    public Guid Id { get; init; }
    public string InstitutionName { get; init; } = string.Empty;
    public string InstitutionId { get; init; } = string.Empty;
    public string Provider { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public DateTime? LastSyncDate { get; init; }
    public string? LastError { get; init; }
    /// <summary>
    /// Null when the domain connection has no linked-account collection, because the handler maps
    /// it with a null-conditional select. Unlike the other members it has a setter, so it can be
    /// replaced after construction.
    /// </summary>
    public List<LinkedBankAccountDto>? LinkedAccounts { get; set; }

    // For syncing
    public string? AccessTokenEncrypted { get; init; }
}

/// <summary>
/// DTO for linked bank account
/// </summary>
public record LinkedBankAccountDto
{
    public Guid Id { get; init; }
    public string ExternalAccountId { get; init; } = string.Empty;
    public Guid? InternalAccountId { get; init; }
    public string? InternalAccountName { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public string? Mask { get; init; }
    public bool IsSyncEnabled { get; init; }
    /// <summary>
    /// True only when syncing is enabled and the account is mapped to an internal account. For
    /// example, IsSyncEnabled true with InternalAccountId null gives false.
    /// </summary>
    public bool CanSync => IsSyncEnabled && InternalAccountId.HasValue;
    public bool IsSkipped { get; init; }
}

/// <summary>
/// Handler for getting active bank connections
/// </summary>
public class GetActiveBankConnectionsQueryHandler : IRequestHandler<GetActiveBankConnectionsQuery, IReadOnlyList<BankConnectionDto>>
{
    private readonly IBankConnectionRepository _connectionRepository;

    public GetActiveBankConnectionsQueryHandler(IBankConnectionRepository connectionRepository)
    {
        _connectionRepository = connectionRepository;
    }

    public async Task<IReadOnlyList<BankConnectionDto>> Handle(
        GetActiveBankConnectionsQuery request, 
        CancellationToken cancellationToken)
    {
        // Which connections count as active is decided entirely by this repository call; the
        // handler adds no filtering.
        var connections = await _connectionRepository.GetActiveConnectionsWithAccountsAsync(cancellationToken);

        // The whole result is mapped into lists straight away, so callers get a list that no
        // longer depends on the loaded domain objects.
        return connections.Select(c => new BankConnectionDto
        {
            Id = c.Id.Value,
            InstitutionName = c.InstitutionName,
            InstitutionId = c.InstitutionId,
            Provider = c.Provider.ToString(),
            Status = c.Status.ToString(),
            LastSyncDate = c.LastSuccessfulSync,
            LastError = c.LastError,
            AccessTokenEncrypted = c.AccessTokenEncrypted,
            LinkedAccounts = c.LinkedAccounts?.Select(la => new LinkedBankAccountDto
            {
                Id = la.Id.Value,
                ExternalAccountId = la.ExternalAccountId,
                InternalAccountId = la.InternalAccountId?.Value,
                AccountName = la.Name,
                IsSyncEnabled = la.IsEnabled,
                IsSkipped = la.IsSkipped
            }).ToList()
        }).ToList();
    }
}
