/*
 * Refreshes valuations for the real estate accounts that the application query reports as stale,
 * in one background pass started by StartBackgroundRefresh. It first checks in a short-lived scope
 * that the valuation service is available, then fetches the stale account ids through MediatR,
 * then sends one refresh command per account, each in a fresh service scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

public class PropertyValuationStartupService
{
    private readonly Microsoft.Extensions.DependencyInjection.IServiceScopeFactory _scopeFactory;
    private readonly Microsoft.Extensions.Logging.ILogger<PropertyValuationStartupService> _logger;

    public PropertyValuationStartupService(
        Microsoft.Extensions.DependencyInjection.IServiceScopeFactory scopeFactory,
        Microsoft.Extensions.Logging.ILogger<PropertyValuationStartupService> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    public void StartBackgroundRefresh()
    {
        // The task is neither awaited nor returned, so the caller is not blocked, and any
        // exception that escapes the refresh is logged here because nothing else observes it.
        System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                await RefreshStaleValuationsAsync();
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "Property valuation auto-refresh failed");
            }
        });
    }

    private async System.Threading.Tasks.Task RefreshStaleValuationsAsync()
    {
        using (var availabilityScope = _scopeFactory.CreateScope())
        {
            var valuationService = availabilityScope.ServiceProvider
                .GetRequiredService<RenlaRa.Application.RealEstate.Services.IPropertyValuationService>();
            if (!valuationService.IsAvailable)
            {
                _logger.LogInformation("Property valuation auto-refresh skipped: no AI provider configured");
                return;
            }
        }

        System.Collections.Generic.IReadOnlyList<System.Guid> staleAccountIds;
        using (var queryScope = _scopeFactory.CreateScope())
        {
            var mediator = queryScope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
            var query = new RenlaRa.Application.RealEstate.Queries.GetStaleRealEstateAccounts.GetStaleRealEstateAccountsQuery();
            staleAccountIds = await mediator.Send(query);
        }

        if (staleAccountIds.Count == 0)
        {
            _logger.LogDebug("No stale real estate accounts found");
            return;
        }

        _logger.LogInformation("Found {Count} stale real estate accounts, starting refresh", staleAccountIds.Count);

        // Each account gets its own scope and its own try/catch, so an exception for one account
        // is logged and the loop moves on to the next.
        foreach (var accountId in staleAccountIds)
        {
            try
            {
                using var commandScope = _scopeFactory.CreateScope();
                var mediator = commandScope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
                var cmd = new RenlaRa.Application.RealEstate.Commands.RefreshPropertyValuation.RefreshPropertyValuationCommand(accountId);
                var result = await mediator.Send(cmd);

                // An empty Guid from the command counts as a failed refresh, and any other id
                // counts as success.
                if (result != System.Guid.Empty)
                {
                    _logger.LogInformation("Refreshed property valuation for account {AccountId}", accountId);
                }
                else
                {
                    _logger.LogWarning("Failed to refresh property valuation for account {AccountId}", accountId);
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "Error refreshing property valuation for account {AccountId}", accountId);
            }

            // The four-second pause follows every account, including the last, so three stale
            // accounts add about 12 seconds of waiting. No cancellation token is passed, so the
            // loop runs until the list ends.
            await System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(4));
        }

        _logger.LogInformation("Property valuation auto-refresh complete");
    }
}
