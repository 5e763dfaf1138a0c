/*
 * Turns a create-transaction request into stored rows. Handle resolves the account and picks a
 * factory by the request's origin. It then applies optional fields, the business share, a split or
 * a category, and any transfer leg. It commits once so the rows exist, then links tags, recomputes
 * balances from stored sums and commits again. CategorizeAsync, ApplyStatus and
 * RecalculateAccountBalanceAsync are helpers that Handle calls in that order.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.CreateTransaction;

/// <summary>
/// Creates one transaction from the request: a plain entry, a split, or one side of a transfer
/// whose opposite leg is created in the target account. The transaction is saved first, then
/// its tags and the balances of the accounts it touched.
/// </summary>
public class CreateTransactionCommandHandler : IRequestHandler<CreateTransactionCommand, Guid>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly ITagRepository _tagRepository;
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<CreateTransactionCommandHandler> _logger;

    public CreateTransactionCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository,
        ITagRepository tagRepository,
        IPayeeMasterRepository payeeMasterRepository,
        IUnitOfWork unitOfWork,
        ILogger<CreateTransactionCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
        _tagRepository = tagRepository;
        _payeeMasterRepository = payeeMasterRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid> Handle(CreateTransactionCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        var accountId = AccountId.From(request.AccountId);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new NotFoundException(nameof(Account), request.AccountId);

        // The request carries a bare decimal, which is read in the account's currency.
        var amount = new Money(request.Amount, account.Currency);
        var payee = request.Payee!;

        Transaction transaction;
        // A bank download needs both a linked account and an external id. A request with only one
        // of them falls through to the import or manual path.
        if (request.LinkedAccountId.HasValue && !string.IsNullOrWhiteSpace(request.ExternalTransactionId))
        {
            transaction = Transaction.CreateFromBankDownload(
                accountId,
                request.Date,
                amount,
                payee,
                new LinkedBankAccountId(request.LinkedAccountId.Value),
                request.ExternalTransactionId,
                memo: request.Memo,
                plaidCategory: request.PlaidCategory,
                isBankPending: request.IsBankPending);
        }
        else if (!string.IsNullOrWhiteSpace(request.ImportId))
        {
            // The payee text is passed for two separate arguments, and a missing ImportSource is
            // recorded as "Manual".
            transaction = Transaction.CreateFromImport(
                accountId,
                request.Date,
                amount,
                payee,
                payee,
                request.ImportId,
                request.ImportSource ?? "Manual",
                memo: request.Memo);
        }
        else
        {
            transaction = Transaction.Create(accountId, request.Date, amount, payee, null, request.Memo);
        }

        // Null means not sent, so an empty string is still applied; the same holds for Reference
        // below.
        if (request.CheckNumber != null)
            transaction.SetCheckNumber(request.CheckNumber);

        if (request.Reference != null)
            transaction.SetReference(request.Reference);

        // Personal transactions skip this. Any other type is tied to a business, and
        // BusinessId.Default is used when the request names none.
        if (request.BusinessType != BusinessType.Personal)
        {
            var businessRef = request.BusinessId.HasValue
                ? new BusinessId(request.BusinessId.Value)
                : BusinessId.Default;
            transaction.SetBusinessType(request.BusinessType, businessRef, request.BusinessPortion);
        }

        // Guid.Empty counts as no transfer, the same as null.
        var isTransfer = request.TransferAccountId.HasValue && request.TransferAccountId.Value != Guid.Empty;
        // Fewer than two split lines leave the transaction unsplit, so a single split line is
        // ignored.
        var isSplit = request.Splits is { Count: >= 2 };

        if (isSplit)
        {
            // Split amounts come as parts of the amount's size and take its sign, e.g. splits 70
            // and 50 on a -120 withdrawal become -70 and -50.
            transaction.ConvertToSplit(request.Splits!.Select(s => (
                new Money(request.Amount < 0 ? -s.Amount : s.Amount, account.Currency),
                s.CategoryId.HasValue && s.CategoryId.Value != Guid.Empty ? CategoryId.From(s.CategoryId.Value) : null,
                s.Memo)));

            // Business settings on request split i are set on Splits[i]. This needs the splits
            // that ConvertToSplit builds to keep the request's order.
            for (var i = 0; i < request.Splits!.Count; i++)
            {
                var split = request.Splits[i];
                if (split.BusinessType != BusinessType.Personal)
                    transaction.Splits[i].SetBusinessType(split.BusinessType, split.BusinessPortion);
            }
        }
        else if (!isTransfer)
        {
            // Only a plain entry is categorised here. A request that is both split and transfer
            // takes the split branch and still gets its transfer leg below.
            await CategorizeAsync(transaction, request.CategoryId, request.AutoCategorize, payee, cancellationToken);
        }

        await _transactionRepository.AddAsync(transaction, cancellationToken);

        Account? transferAccount = null;
        if (isTransfer)
        {
            var transferAccountId = AccountId.From(request.TransferAccountId!.Value);
            if (transferAccountId == accountId)
                throw new ConflictException("Cannot transfer to the same account.");

            // Throws NotFoundException when the target account does not exist.
            transferAccount = await _accountRepository.GetByIdAsync(transferAccountId, cancellationToken)
                ?? throw new NotFoundException(nameof(Account), request.TransferAccountId.Value);

            // The opposite leg carries the negated amount in the target account's currency, e.g.
            // -250.00 leaving checking arrives as +250.00 in savings.
            var pair = Transaction.Create(
                transferAccountId,
                request.Date,
                new Money(-request.Amount, transferAccount.Currency),
                "Transfer from " + account.Name,
                null,
                request.Memo);
            await _transactionRepository.AddAsync(pair, cancellationToken);

            // Each leg records the other's id, so either side can find its pair. The source payee
            // is renamed only after the pair exists.
            transaction.LinkAsTransfer(pair.Id);
            pair.LinkAsTransfer(transaction.Id);
            transaction.UpdatePayeeDisplayName("Transfer to " + transferAccount.Name);
        }

        // Status is set after transfer linking and before the first commit, so the first save
        // already includes it.
        ApplyStatus(transaction, request.Status);

        // The rows must exist before their tag links and before the balances are summed.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Blank names are skipped and the rest are trimmed for lookup. A name with no matching tag
        // creates a new tag from the name as sent. Only the main transaction is tagged, never the
        // transfer leg.
        if (request.TagNames is { Count: > 0 })
        {
            var tagIds = new List<TagId>();
            foreach (var tagName in request.TagNames)
            {
                if (string.IsNullOrWhiteSpace(tagName)) continue;

                var tag = await _tagRepository.GetByNameAsync(tagName.Trim(), cancellationToken);
                if (tag == null)
                {
                    tag = Tag.Create(tagName);
                    await _tagRepository.AddAsync(tag, cancellationToken);
                }
                tagIds.Add(tag.Id);
            }

            await _transactionRepository.SyncTagsAsync(transaction.Id, tagIds, cancellationToken);
        }

        // Balances are summed after the first commit, so the new rows count. The second commit
        // stores the balances and any tags created above.
        await RecalculateAccountBalanceAsync(account, cancellationToken);
        if (transferAccount != null)
            await RecalculateAccountBalanceAsync(transferAccount, cancellationToken);

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Created transaction {TransactionId} in account {AccountId} for {Amount}",
            transaction.Id.Value, request.AccountId, request.Amount);

        return transaction.Id.Value;
    }

    /// <summary>
    /// A given category is applied as a manual choice. Without one, and with AutoCategorize on,
    /// the default category of the payee's master record is applied as a rule match.
    /// </summary>
    private async Task CategorizeAsync(
        Transaction transaction,
        Guid? requestedCategoryId,
        bool autoCategorize,
        string payee,
        CancellationToken cancellationToken)
    {
        // Guid.Empty counts as no category, the same as null.
        if (requestedCategoryId.HasValue && requestedCategoryId.Value != Guid.Empty)
        {
            var categoryId = CategoryId.From(requestedCategoryId.Value);
            // Only existence matters; the loaded category is discarded and a missing one throws.
            _ = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken)
                ?? throw new NotFoundException(nameof(Category), requestedCategoryId.Value);
            transaction.Categorize(categoryId, CategorySource.Manual);
            return;
        }

        if (!autoCategorize)
            return;

        // The lookup uses PayeeMaster.NormalizeName of the payee text. No master, or a master with
        // no default category, leaves the transaction uncategorised.
        var payeeMaster = await _payeeMasterRepository.GetByNormalizedNameAsync(
            PayeeMaster.NormalizeName(payee), cancellationToken);
        if (payeeMaster?.DefaultCategoryId != null)
        {
            transaction.Categorize(payeeMaster.DefaultCategoryId, CategorySource.Rule, "PayeeDefault");
        }
    }

    /// <summary>
    /// New transactions start Pending; Cleared and Reconciled are reached through the domain's own
    /// steps, and Void through Void.
    /// </summary>
    private static void ApplyStatus(Transaction transaction, TransactionStatus? status)
    {
        // Reconciled clears first and then reconciles. Any other value, null included, leaves the
        // transaction as the factory made it.
        switch (status)
        {
            case TransactionStatus.Cleared:
                transaction.Clear();
                break;
            case TransactionStatus.Reconciled:
                transaction.Clear();
                transaction.Reconcile();
                break;
            case TransactionStatus.Void:
                transaction.Void();
                break;
        }
    }

    /// <summary>
    /// Opening balance plus the sum of every stored transaction of the account.
    /// </summary>
    private async Task RecalculateAccountBalanceAsync(Account account, CancellationToken cancellationToken)
    {
        // The range DateOnly.MinValue to MaxValue spans every date, so every transaction of the
        // account is summed. For example, an opening balance of 1,000.00 with rows summing to
        // -250.00 gives 750.00.
        var transactionSum = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            account.Id,
            DateOnly.MinValue,
            DateOnly.MaxValue,
            cancellationToken);

        account.UpdateBalance(new Money(account.OpeningBalance.Amount + transactionSum, account.Currency));
    }
}
