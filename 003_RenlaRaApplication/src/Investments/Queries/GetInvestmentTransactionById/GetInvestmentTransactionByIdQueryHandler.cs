/*
 * Looks up one investment transaction by id and turns it into a DTO, or returns null when no
 * transaction matches. After the transaction is found, it makes separate repository calls one
 * after the other: first the owning account for its name, then the security for its symbol and
 * name when the transaction references one. A missing account yields "Unknown", and a missing
 * security leaves both security fields null.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetInvestmentTransactionById;

public class GetInvestmentTransactionByIdQueryHandler : IRequestHandler<GetInvestmentTransactionByIdQuery, InvestmentTransactionDto?>
{
    private readonly IInvestmentTransactionRepository _investmentTransactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ISecurityRepository _securityRepository;

    public GetInvestmentTransactionByIdQueryHandler(
        IInvestmentTransactionRepository investmentTransactionRepository,
        IAccountRepository accountRepository,
        ISecurityRepository securityRepository)
    {
        _investmentTransactionRepository = investmentTransactionRepository;
        _accountRepository = accountRepository;
        _securityRepository = securityRepository;
    }

    public async Task<InvestmentTransactionDto?> Handle(GetInvestmentTransactionByIdQuery request, CancellationToken cancellationToken)
    {
        // Wraps the raw Guid in the typed id that the repository expects.
        var transactionId = new InvestmentTransactionId(request.TransactionId);
        var transaction = await _investmentTransactionRepository.GetByIdAsync(transactionId, cancellationToken);

        // Returning here means an unknown id triggers no account or security lookups.
        if (transaction is null)
        {
            return null;
        }

        var account = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
        var accountName = account?.Name ?? "Unknown";

        string? symbol = null;
        string? securityName = null;
        // The security is fetched only when the transaction carries a security id. Symbol and
        // SecurityName stay null in that case, and also when the id points to no stored security.
        if (transaction.SecurityId is not null)
        {
            var security = await _securityRepository.GetByIdAsync(transaction.SecurityId, cancellationToken);
            if (security is not null)
            {
                symbol = security.Symbol;
                securityName = security.Name;
            }
        }

        // Map InvestmentTransactionType back to InvestmentAction for the DTO
        InvestmentAction? action = transaction.Type switch
        {
            InvestmentTransactionType.Buy => InvestmentAction.Buy,
            InvestmentTransactionType.Sell => InvestmentAction.Sell,
            InvestmentTransactionType.Dividend => InvestmentAction.Dividend,
            _ => null
        };

        // Shares is the absolute quantity, so a stored quantity of -10 appears as 10. The list
        // query passes the signed value instead. Commission stays null when no fees are recorded,
        // and Action is null for any type other than Buy, Sell or Dividend.
        return new InvestmentTransactionDto
        {
            Id = transaction.Id.Value,
            AccountId = transaction.AccountId.Value,
            AccountName = accountName,
            Date = transaction.Date,
            SecurityId = transaction.SecurityId?.Value,
            Symbol = symbol,
            SecurityName = securityName,
            Action = action,
            Name = transaction.Name,
            Shares = Math.Abs(transaction.Quantity),
            PricePerShare = transaction.Price,
            Commission = transaction.Fees?.Amount,
            Amount = transaction.Amount.Amount,
            CurrencyCode = transaction.Amount.Currency.Code,
            Memo = transaction.Notes,
        };
    }
}
