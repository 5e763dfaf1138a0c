/*
 * Creates a wallet connection for an existing account and returns its new id. Handle casts the
 * integer chain to BlockchainNetwork and loads the account, throwing NotFoundException if it is
 * missing. It then throws a ValidationException if a connection with the same trimmed address on
 * that chain already exists. Only once both checks pass does it create the connection, add it,
 * save through the unit of work and log the id.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.AddWalletConnection;

public class AddWalletConnectionCommandHandler : IRequestHandler<AddWalletConnectionCommand, Guid>
{
    private readonly IWalletConnectionRepository _walletConnectionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// The logger is optional and defaults to null; the log call uses ?. so a missing logger just
    /// skips logging.
    /// </summary>
    private readonly ILogger<AddWalletConnectionCommandHandler>? _logger;

    public AddWalletConnectionCommandHandler(
        IWalletConnectionRepository walletConnectionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<AddWalletConnectionCommandHandler>? logger = null)
    {
        _walletConnectionRepository = walletConnectionRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid> Handle(AddWalletConnectionCommand request, CancellationToken cancellationToken)
    {
        var chain = (BlockchainNetwork)request.Chain;
        var accountId = AccountId.From(request.AccountId);

        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        if (account is null)
            throw new NotFoundException("Account", request.AccountId);

        // The lookup uses the trimmed address, so ' abc ' and 'abc' on the same chain count as a
        // duplicate.
        var existing = await _walletConnectionRepository.GetByAddressAndChainAsync(
            request.Address.Trim(), chain, cancellationToken);

        if (existing is not null)
            throw new Common.Exceptions.ValidationException(
                "Address",
                $"A wallet connection for address '{request.Address.Trim()}' on {chain} already exists.");

        var connection = WalletConnection.Create(
            request.Address,
            chain,
            request.Label,
            accountId);

        await _walletConnectionRepository.AddAsync(connection, cancellationToken);
        // The save comes after AddAsync and before the id is logged and returned.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger?.LogInformation(
            "Created wallet connection {WalletConnectionId} for {Chain} address {Address}",
            connection.Id.Value, chain, request.Address);

        return connection.Id.Value;
    }
}
