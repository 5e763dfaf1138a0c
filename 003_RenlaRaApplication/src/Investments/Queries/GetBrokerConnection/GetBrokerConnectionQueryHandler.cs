/*
 * Returns one broker connection for a provider as a DTO, or null when the provider has none.
 * Handle picks between two repository lookups based on IncludeLinkedAccounts, then copies the
 * entity and each of its linked accounts into flat DTOs, unwrapping ID value objects to their raw
 * values.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetBrokerConnection;

public class GetBrokerConnectionQueryHandler : IRequestHandler<GetBrokerConnectionQuery, BrokerConnectionDto?>
{
    private readonly IBrokerConnectionRepository _repository;

    public GetBrokerConnectionQueryHandler(IBrokerConnectionRepository repository)
    {
        _repository = repository;
    }

    public async Task<BrokerConnectionDto?> Handle(
        GetBrokerConnectionQuery request,
        CancellationToken cancellationToken)
    {
        BrokerConnection? connection;

        if (request.IncludeLinkedAccounts)
        {
            connection = await _repository.GetFirstByProviderAsync(request.Provider, cancellationToken);
        }
        else
        {
            // When several connections exist for the provider, only the first one returned is
            // used; an empty result gives null.
            var results = await _repository.GetByProviderAsync(request.Provider, cancellationToken);
            connection = results.FirstOrDefault();
        }

        // A missing connection comes back as null rather than as an error, so callers must handle
        // the absent case.
        if (connection == null)
        {
            return null;
        }

        return MapToDto(connection);
    }

    /// <summary>
    /// Maps field by field; every linked account on the entity becomes a LinkedBrokerAccountDto,
    /// and an unset InternalAccountId stays null instead of being unwrapped.
    /// </summary>
    private static BrokerConnectionDto MapToDto(BrokerConnection connection)
    {
        return new BrokerConnectionDto
        {
            Id = connection.Id.Value,
            UserId = connection.UserId,
            InstitutionName = connection.InstitutionName,
            Provider = connection.Provider,
            Status = connection.Status,
            LastSuccessfulSync = connection.LastSuccessfulSync,
            LastAttemptedSync = connection.LastAttemptedSync,
            LastError = connection.LastError,
            LinkedAccounts = connection.LinkedAccounts.Select(a => new LinkedBrokerAccountDto
            {
                Id = a.Id.Value,
                ExternalAccountId = a.ExternalAccountId,
                Name = a.Name,
                AccountType = a.AccountType,
                Mask = a.Mask,
                CurrencyCode = a.CurrencyCode,
                InternalAccountId = a.InternalAccountId?.Value,
                IsEnabled = a.IsEnabled,
                LastSyncDate = a.LastSyncDate,
                TotalValue = a.TotalValue,
                CashBalance = a.CashBalance
            }).ToList()
        };
    }
}
