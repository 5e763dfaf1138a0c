/*
 * Connects an existing marketplace account to its platform API. It loads the account, picks the
 * first injected API client whose Platform matches the account's, and has that client validate the
 * raw credentials. Only after validation succeeds are the credentials and any refresh token
 * encrypted, stored on the account and committed through the unit of work. A missing account, an
 * unsupported platform or rejected credentials throw before the account is changed.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.ConnectMarketplaceAccount;

public class ConnectMarketplaceAccountCommandHandler : IRequestHandler<ConnectMarketplaceAccountCommand>
{
    private readonly IMarketplaceAccountRepository _repository;
    /// <summary>
    /// All registered clients arrive here and one is chosen per call by matching Platform, so if
    /// two clients share a platform, only the first in enumeration order is used.
    /// </summary>
    private readonly IEnumerable<IMarketplaceApiClient> _apiClients;
    private readonly ITokenEncryptionService _encryptionService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ConnectMarketplaceAccountCommandHandler> _logger;

    public ConnectMarketplaceAccountCommandHandler(
        IMarketplaceAccountRepository repository,
        IEnumerable<IMarketplaceApiClient> apiClients,
        ITokenEncryptionService encryptionService,
        IUnitOfWork unitOfWork,
        ILogger<ConnectMarketplaceAccountCommandHandler> logger)
    {
        _repository = repository;
        _apiClients = apiClients;
        _encryptionService = encryptionService;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(ConnectMarketplaceAccountCommand request, CancellationToken cancellationToken)
    {
        var accountId = MarketplaceAccountId.From(request.MarketplaceAccountId);
        var account = await _repository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new InvalidOperationException($"Marketplace account {request.MarketplaceAccountId} not found.");

        // Find the API client for this platform
        var apiClient = _apiClients.FirstOrDefault(c => c.Platform == account.Platform)
            ?? throw new NotSupportedException($"API connection is not supported for {account.Platform}. Use CSV import instead.");

        // Validate credentials before saving
        _logger.LogInformation(
            "Validating API credentials for {Platform} account {AccountName}",
            account.Platform, account.Name);

        // Validation sees the plaintext credentials; encryption comes only afterwards, so a
        // rejected credential is never encrypted or stored.
        var isValid = await apiClient.ValidateCredentialsAsync(request.Credentials, cancellationToken);
        if (!isValid)
        {
            _logger.LogWarning(
                "API credential validation failed for {Platform} account {AccountName}",
                account.Platform, account.Name);

            throw new InvalidOperationException(
                $"The provided credentials are invalid for {account.Platform}.");
        }

        var encryptedCredentials = _encryptionService.Encrypt(request.Credentials);
        // A missing refresh token stays null instead of being encrypted, and the account receives
        // null for it.
        var encryptedRefreshToken = request.RefreshToken is not null
            ? _encryptionService.Encrypt(request.RefreshToken)
            : null;

        account.UpdateApiCredentials(encryptedCredentials, encryptedRefreshToken);
        await _repository.UpdateAsync(account, cancellationToken);
        // The change is committed by SaveChangesAsync after the repository update, and the success
        // message is logged only once saving returns.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Successfully connected {Platform} account {AccountName}",
            account.Platform, account.Name);
    }
}
