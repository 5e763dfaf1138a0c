/*
 * Turns a transfer into a loan account into loan-side transactions: the full payment is credited
 * to the loan, and separate interest and escrow charges come from the amortization schedule entry
 * nearest the transfer date. HandleIfLoanTransferAsync returns early when the target is not a
 * loan. Otherwise it splits the amount and creates transactions that share a group tag in their
 * memos. It then links the source transaction as a confirmed transfer, recalculates both balances
 * and ends with the single SaveChangesAsync call. The private helpers match a schedule entry, get
 * or create categories and recompute balances, and HasLoanGroupTag lets callers recognise the
 * tagged transactions by memo.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using System.Text.RegularExpressions;

namespace RenlaRa.Application.Accounts.Services;

/// <summary>
/// Domain service that detects when a transaction is a loan transfer
/// and automatically creates amortized loan payment transactions.
/// </summary>
public partial class LoanTransferDetectionService : ILoanTransferDetectionService
{
    /// <summary>
    /// Shared result returned whenever the target is missing or not a loan; no transaction IDs are
    /// set, so callers can treat the transfer as ordinary.
    /// </summary>
    private static readonly LoanTransferResult NotALoan =
        new(false, null, null, null);

    /// <summary>
    /// Repositories stage new and changed entities; the unit of work commits them together at the
    /// end of HandleIfLoanTransferAsync.
    /// </summary>
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<LoanTransferDetectionService> _logger;

    /// <summary>
    /// Matches the memo tag built at step 4; 36 hex-or-hyphen characters fit the default hyphenated
    /// Guid text used there.
    /// </summary>
    [GeneratedRegex(@"\[LoanGroup:[0-9a-fA-F\-]{36}\]")]
    private static partial Regex LoanGroupTagRegex();

    /// <summary>
    /// All collaborators are injected and stored unchanged; the service keeps no other per-call
    /// state.
    /// </summary>
    public LoanTransferDetectionService(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        ITransferLinkRepository transferLinkRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<LoanTransferDetectionService> logger)
    {
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
        _transferLinkRepository = transferLinkRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<LoanTransferResult> HandleIfLoanTransferAsync(
        TransactionId sourceTransactionId,
        AccountId sourceAccountId,
        AccountId targetAccountId,
        decimal amount,
        DateOnly date,
        string payee,
        CancellationToken ct = default)
    {
        // 1. Load target account — is it a loan?
        var targetAccount = await _accountRepository.GetByIdAsync(targetAccountId, ct);
        // A missing account and a non-loan account are handled the same way: nothing is created or
        // saved.
        if (targetAccount is null || !targetAccount.AccountType.IsLoanAccount())
        {
            return NotALoan;
        }

        _logger.LogInformation(
            "Loan transfer detected: {Amount} to {LoanName} ({AccountType}) on {Date}",
            amount, targetAccount.Name, targetAccount.AccountType, date);

        // 2. Extract loan data from target account
        var loanData = targetAccount.GetTypeSpecificData<LoanAccountData>();

        // 3. Generate amortization schedule and split the payment
        decimal interestPortion = 0;
        decimal escrowPortion = 0;
        // Signs are dropped everywhere, so an outflow of -1500 and an inflow of 1500 produce the
        // same split. With no usable loan data, the whole amount stays principal.
        decimal principalPortion = Math.Abs(amount);

        // The schedule needs a positive original amount, rate and term; a zero-rate loan also
        // falls back to all-principal.
        if (loanData is not null &&
            loanData.OriginalAmount > 0 &&
            loanData.InterestRate > 0 &&
            loanData.TermMonths > 0)
        {
            // Any exception from schedule generation is caught, and the split is reset to
            // all-principal instead of aborting the transfer.
            try
            {
                // Use LoanStartDate if stored, otherwise estimate from payment date and term
                var startDate = loanData.LoanStartDate
                    ?? date.AddMonths(-loanData.TermMonths);

                // PaymentFrequency defaults to "Monthly", and a non-positive PaymentAmount is
                // passed as null.
                var schedule = LoanAmortizationCalculator.GenerateSchedule(
                    principal: loanData.OriginalAmount,
                    annualRate: loanData.InterestRate,
                    termMonths: loanData.TermMonths,
                    startDate: startDate,
                    frequency: loanData.PaymentFrequency ?? "Monthly",
                    fixedPayment: loanData.PaymentAmount > 0 ? loanData.PaymentAmount : null,
                    ratePeriods: loanData.RatePeriods,
                    defaultEscrow: loanData.EscrowAmount ?? 0,
                    extraPayment: loanData.ExtraPaymentAmount);

                // Find the closest scheduled payment to the transfer date
                // Allow a tolerance of ±15 days for matching
                var closestEntry = FindClosestEntry(schedule, date);

                // When no entry lies within 15 days, the all-principal defaults set above are
                // kept.
                if (closestEntry is not null)
                {
                    interestPortion = closestEntry.InterestPortion;
                    escrowPortion = closestEntry.EscrowPortion;
                    // Example: a payment of 1500 against an entry with 900 interest and 300 escrow
                    // leaves 300 principal.
                    principalPortion = Math.Abs(amount) - interestPortion - escrowPortion;

                    if (principalPortion < 0)
                    {
                        _logger.LogWarning(
                            "Loan payment {Amount} is less than interest ({Interest}) + escrow ({Escrow}). Setting principal to 0 and proportionally reducing.",
                            Math.Abs(amount), interestPortion, escrowPortion);
                        
                        // Example: a payment of 100 with 80 interest and 40 escrow gives a total
                        // of 120. Interest becomes round(100 × 80/120) = 66.67 and escrow takes
                        // the remaining 33.33, so the two still add up exactly to the payment.
                        principalPortion = 0;
                        var totalDeducted = interestPortion + escrowPortion;
                        if (totalDeducted > 0)
                        {
                            interestPortion = Math.Round(Math.Abs(amount) * (interestPortion / totalDeducted), 2);
                            escrowPortion = Math.Abs(amount) - interestPortion;
                        }
                    }

                    _logger.LogInformation(
                        "Amortization breakdown: Principal={Principal}, Interest={Interest}, Escrow={Escrow}",
                        principalPortion, interestPortion, escrowPortion);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Failed to generate amortization schedule for {LoanName}. Using all-principal fallback.",
                    targetAccount.Name);
                // Fallback: all to principal
                principalPortion = Math.Abs(amount);
                interestPortion = 0;
                escrowPortion = 0;
            }
        }
        else
        {
            _logger.LogWarning(
                "Loan {LoanName} missing rate/term/amount data. Using all-principal fallback.",
                targetAccount.Name);
        }

        // 4. Generate a loan group ID to link the split transactions
        var groupId = Guid.NewGuid();
        // This same tag goes into every memo created in this call, which is what HasLoanGroupTag
        // later recognises.
        var groupTag = $"[LoanGroup:{groupId}]";

        // 5. Create the loan payment transaction
        var paymentTransaction = Transaction.Create(
            accountId: targetAccountId,
            date: date,
            amount: new Money(Math.Abs(amount), targetAccount.Currency),
            payeeName: payee ?? "Payment from transfer");

        // The payment is created cleared and carries the full positive amount. The interest and
        // escrow rows below are negative, so together they net to the principal portion on the
        // loan account.
        paymentTransaction.UpdateMemo($"Loan payment {groupTag}");
        paymentTransaction.Clear();
        await _transactionRepository.AddAsync(paymentTransaction, ct);

        // 6. Create interest charge transaction (if applicable)
        TransactionId? interestTransactionId = null;
        // Interest and escrow rows exist only for positive portions; their IDs stay null in the
        // result otherwise.
        if (interestPortion > 0)
        {
            var interestTransaction = Transaction.Create(
                accountId: targetAccountId,
                date: date,
                amount: new Money(-interestPortion, targetAccount.Currency),
                payeeName: "Interest Charge");

            interestTransaction.UpdateMemo($"Interest portion {groupTag}");
            interestTransaction.Clear();

            // Auto-categorize as Interest Expense
            var interestCategory = await GetOrCreateCategoryAsync("Interest Expense", CategoryType.Expense, ct);
            if (interestCategory is not null)
            {
                // Categorized with a Rule source under the "LoanTransferDetection" label; if the
                // lookup returns null, the row stays uncategorized.
                interestTransaction.Categorize(interestCategory.Id, CategorySource.Rule, "LoanTransferDetection");
            }

            await _transactionRepository.AddAsync(interestTransaction, ct);
            interestTransactionId = interestTransaction.Id;
        }

        // 7. Create escrow transaction (if applicable)
        TransactionId? escrowTransactionId = null;
        if (escrowPortion > 0)
        {
            var escrowTransaction = Transaction.Create(
                accountId: targetAccountId,
                date: date,
                amount: new Money(-escrowPortion, targetAccount.Currency),
                payeeName: "Escrow Payment");

            escrowTransaction.UpdateMemo($"Escrow portion {groupTag}");
            escrowTransaction.Clear();

            // Auto-categorize as Escrow
            var escrowCategory = await GetOrCreateCategoryAsync("Escrow", CategoryType.Transfer, ct);
            if (escrowCategory is not null)
            {
                escrowTransaction.Categorize(escrowCategory.Id, CategorySource.Rule, "LoanTransferDetection");
            }

            await _transactionRepository.AddAsync(escrowTransaction, ct);
            escrowTransactionId = escrowTransaction.Id;
        }

        // 8. Link source ↔ loan payment as transfer
        var sourceTransaction = await _transactionRepository.GetByIdAsync(sourceTransactionId, ct);
        // If the source transaction cannot be loaded, no link is made, but the loan-side rows are
        // still added and saved.
        if (sourceTransaction is not null)
        {
            // The link is set in both directions so that either side can reach its counterpart.
            sourceTransaction.LinkAsTransfer(paymentTransaction.Id);
            paymentTransaction.LinkAsTransfer(sourceTransaction.Id);

            // Update payee display on source
            var sourceAccount = await _accountRepository.GetByIdAsync(sourceAccountId, ct);
            sourceTransaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");

            // 9. Create transfer link
            var transferLink = new TransferLink(
                TransferLinkId.New(),
                outgoingTransactionId: sourceTransaction.Id,
                incomingTransactionId: paymentTransaction.Id,
                outgoingAccountId: sourceAccountId,
                incomingAccountId: targetAccountId);
            // The link is confirmed at creation because the loan target was already checked.
            transferLink.Confirm();

            await _transferLinkRepository.AddAsync(transferLink, ct);

            // 10. Recalculate source account balance
            if (sourceAccount is not null)
            {
                // This runs only when both the source transaction and the source account were
                // found.
                await RecalculateAccountBalanceAsync(sourceAccount, ct);
            }
        }

        // 11. Recalculate loan account balance
        await RecalculateAccountBalanceAsync(targetAccount, ct);

        // 12. Save all changes
        await _unitOfWork.SaveChangesAsync(ct);

        _logger.LogInformation(
            "Loan payment created: Payment={PaymentId}, Interest={InterestId}, Escrow={EscrowId}, Group={GroupId}",
            paymentTransaction.Id.Value, interestTransactionId?.Value, escrowTransactionId?.Value, groupId);

        // The first flag is true here, unlike in NotALoan.
        return new LoanTransferResult(
            true,
            paymentTransaction.Id,
            interestTransactionId,
            escrowTransactionId);
    }

    /// <summary>
    /// Check if a transaction's memo indicates it belongs to a loan group.
    /// </summary>
    public static bool HasLoanGroupTag(string? memo)
    {
        // A null memo counts as untagged; the tag can appear anywhere in the memo text.
        return memo is not null && LoanGroupTagRegex().IsMatch(memo);
    }

    /// <summary>
    /// Find the amortization entry closest to the target date within a tolerance window.
    /// </summary>
    private AmortizationEntry? FindClosestEntry(List<AmortizationEntry> schedule, DateOnly targetDate)
    {
        // An empty schedule yields null, which leaves the caller's all-principal split in place.
        if (schedule.Count == 0) return null;

        AmortizationEntry? best = null;
        int bestDaysDiff = int.MaxValue;

        foreach (var entry in schedule)
        {
            // The distance is measured in whole days, in either direction, using DayNumber.
            var daysDiff = Math.Abs(entry.PaymentDate.DayNumber - targetDate.DayNumber);
            // The strict comparison keeps the earlier entry on ties. Example: with entries on the
            // 1st and the 31st and a target of the 16th, both are 15 days away and the 1st wins.
            if (daysDiff < bestDaysDiff)
            {
                bestDaysDiff = daysDiff;
                best = entry;
            }
        }

        // Only match if within 15 days tolerance
        return bestDaysDiff <= 15 ? best : null;
    }

    /// <summary>
    /// Get a category by name, creating it as a top-level category if it doesn't exist.
    /// </summary>
    private async Task<Category?> GetOrCreateCategoryAsync(
        string name, CategoryType type, CancellationToken ct)
    {
        // Categories are found by name only, so an existing "Escrow" category is reused whatever
        // its type.
        var existing = await _categoryRepository.GetByNameAsync(name, ct);
        if (existing is not null) return existing;

        // A new category is a root with Either usage. It is only added to the repository here and
        // is persisted by the caller's SaveChangesAsync.
        var category = Category.CreateRoot(name, type, CategoryUsageType.Either);
        await _categoryRepository.AddAsync(category, ct);
        // Don't save yet — the main SaveChangesAsync will be called later
        return category;
    }

    /// <summary>
    /// Recalculate an account's balance from its opening balance and transaction sum.
    /// </summary>
    private async Task RecalculateAccountBalanceAsync(Account account, CancellationToken ct)
    {
        // The sum covers every date from DateOnly.MinValue to MaxValue, so the balance is rebuilt
        // from all of the account's transactions rather than adjusted incrementally.
        var txnSum = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            account.Id, DateOnly.MinValue, DateOnly.MaxValue, ct);
        // The opening amount plus the sum is wrapped in the account's own currency.
        var newBalance = new Money(account.OpeningBalance.Amount + txnSum, account.Currency);
        account.UpdateBalance(newBalance);
    }
}
