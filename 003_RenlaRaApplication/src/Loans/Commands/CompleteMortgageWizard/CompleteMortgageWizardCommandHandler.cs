/*
 * Sets up a mortgage account from one command: it either creates a new mortgage account or reloads
 * an existing one, then writes the loan terms and a negated opening balance to it. Settlement
 * costs and an optional payment made to a prior servicer are recorded as transactions that are
 * cleared and reconciled. When statement data is present, a completed first reconciliation is also
 * recorded. Categories are looked up or created through a per-call cache shared by all steps.
 * Everything added through the repositories is persisted by the single SaveChangesAsync call at
 * the end, and the account's Guid is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Loans.Commands.CompleteMortgageWizard;

public class CompleteMortgageWizardCommandHandler : IRequestHandler<CompleteMortgageWizardCommand, Guid>
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// The logger parameter is optional, so this field can hold null; every log call in the class
    /// uses the null-conditional operator for that reason.
    /// </summary>
    private readonly ILogger<CompleteMortgageWizardCommandHandler> _logger;

    public CompleteMortgageWizardCommandHandler(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IReconciliationRepository reconciliationRepository,
        IUnitOfWork unitOfWork,
        ILogger<CompleteMortgageWizardCommandHandler>? logger = null)
    {
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _reconciliationRepository = reconciliationRepository;
        _unitOfWork = unitOfWork;
        // The null-forgiving operator only silences the nullable warning; a null logger is still
        // stored as null.
        _logger = logger!;
    }

    /// <summary>
    /// Throws InvalidOperationException when ExistingAccountId names an account the repository
    /// can't find. That check happens before any transaction, category or reconciliation is added.
    /// On success it returns the Id of the new or reused account.
    /// </summary>
    public async Task<Guid> Handle(CompleteMortgageWizardCommand cmd, CancellationToken ct)
    {
        _logger?.LogInformation(
            "CompleteMortgageWizard: Starting. ExistingAccount={ExistingId}, LoanAmount={LoanAmount}, " +
            "TotalFinanced={Total}, ClosingCosts={CostCount}, AutoReconcile={AutoRecon}",
            cmd.ExistingAccountId, cmd.LoanAmount, cmd.TotalFinancedAmount, cmd.ClosingCosts.Count, cmd.HasStatement);

        _logger?.LogDebug(
            "CompleteMortgageWizard: AccountName={Name}, Rate={Rate}%, Term={Term}mo, Payment={Payment}, ClosingDate={CDate}, Lender={Lender}",
            cmd.AccountName, cmd.InterestRate, cmd.TermMonths, cmd.MonthlyPayment, cmd.ClosingDate, cmd.LenderName);

        foreach (var c in cmd.ClosingCosts)
            _logger?.LogDebug("CompleteMortgageWizard: ClosingCost: {Desc} = {Amount}, Category={Cat}",
                c.Description, c.Amount, c.CategoryName);

        if (cmd.PriorServicerPayment != null)
        {
            var priorPayment = cmd.PriorServicerPayment;
            _logger?.LogInformation(
                "CompleteMortgageWizard: PriorServicerPayment: Servicer={Servicer}, Date={Date}, " +
                "Amount={Amount}, Principal={P}, Interest={I}, Escrow={E}",
                priorPayment.ServicerName, priorPayment.PaymentDate, priorPayment.FullPaymentAmount, priorPayment.PrincipalOverpayment, priorPayment.InterestAmount, priorPayment.EscrowAmount);
        }

        // ══════════════════════════════════════════════════════════════
        // STEP 1: Calculate opening balance
        // ══════════════════════════════════════════════════════════════
        var openingBalance = -Math.Abs(cmd.LoanAmount); // Liability: BeginBal=-500000, displayed as 500,000

        // The sign of LoanAmount is discarded, so both 250000 and -250000 give -250000; STEP 4
        // negates the statement balance the same way.
        _logger?.LogDebug("CompleteMortgageWizard: Opening balance = negated loan amount = {NegLoan}", openingBalance);

        // ══════════════════════════════════════════════════════════════
        // STEP 2: Create or update account
        // ══════════════════════════════════════════════════════════════
        LoanAccountData? existingLoanData = null;

        Account account;
        // On an existing account only the opening balance, loan data and current balance are
        // changed here; AccountName and LenderName from the command are not applied to the account
        // itself.
        if (cmd.ExistingAccountId.HasValue)
        {
            var accountId = AccountId.From(cmd.ExistingAccountId.Value);
            var existing = await _accountRepository.GetByIdAsync(accountId, ct)
                ?? throw new InvalidOperationException($"Account {cmd.ExistingAccountId} not found.");

            account = existing;
            // The old loan data is read before SetTypeSpecificData replaces it, because its
            // RatePeriods and ExtraPaymentAmount are carried into the new record.
            existingLoanData = account.GetTypeSpecificData<LoanAccountData>();

            _logger?.LogDebug("CompleteMortgageWizard: Existing account loaded. OldOpeningBalance={OldOpen}",
                account.OpeningBalance.Amount);

            account.UpdateOpeningBalance(Money.FromCode(openingBalance, cmd.CurrencyCode));

            _logger?.LogInformation("CompleteMortgageWizard: Updated existing account {Id} opening balance to {Amount}",
                account.Id.Value, openingBalance);
        }
        else
        {
            // A new account gets the mortgage type, the negated opening balance and the closing
            // date, and passes null as the last argument of Create.
            var ob = Money.FromCode(openingBalance, cmd.CurrencyCode);
            account = Account.Create(
                cmd.AccountName, AccountType.Mortgage, ob,
                cmd.ClosingDate, null);

            // Institution is set only for a non-blank lender name, so blank or whitespace names
            // leave the account without one.
            if (!string.IsNullOrWhiteSpace(cmd.LenderName))
                account.UpdateInstitution(new Institution(cmd.LenderName));

            // The new account is registered here, so it is saved by the same SaveChangesAsync call
            // as the transactions below.
            await _accountRepository.AddAsync(account, ct);

            _logger?.LogInformation("CompleteMortgageWizard: Created new account {Id} '{Name}' with opening balance {OB}",
                account.Id.Value, cmd.AccountName, openingBalance);
        }

        // Built from scratch on each run, so the command's terms overwrite any earlier ones.
        // PaymentAmount falls back to 0 when MonthlyPayment is null, and PaymentFrequency is fixed
        // to "Monthly". Only RatePeriods and ExtraPaymentAmount survive from existing data, with
        // ExtraPaymentAmount defaulting to 0 on a new account.
        var loanData = new LoanAccountData
        {
            OriginalAmount = cmd.LoanAmount,
            InterestRate = cmd.InterestRate,
            InterestType = cmd.InterestType,
            TermMonths = cmd.TermMonths,
            PaymentAmount = cmd.MonthlyPayment ?? 0,
            PaymentFrequency = "Monthly",
            LenderName = cmd.LenderName,
            LoanNumber = cmd.LoanNumber,
            PropertyAddress = cmd.PropertyAddress,
            PurchasePrice = cmd.PurchasePrice,
            DownPayment = cmd.DownPayment,
            LoanStartDate = cmd.ClosingDate,
            NextPaymentDate = cmd.FirstPaymentDate,
            EscrowAmount = cmd.EscrowAmount,
            HasPmi = cmd.HasPmi,
            PmiAmount = cmd.PmiAmount,
            RatePeriods = existingLoanData?.RatePeriods,
            ExtraPaymentAmount = existingLoanData?.ExtraPaymentAmount ?? 0m,
        };
        account.SetTypeSpecificData(loanData);

        _logger?.LogDebug("CompleteMortgageWizard: LoanAccountData set. OriginalAmount={OA}, Rate={R}%",
            loanData.OriginalAmount, loanData.InterestRate);

        // ══════════════════════════════════════════════════════════════
        // STEP 3: Create closing cost transactions — ALL RECONCILED
        // ══════════════════════════════════════════════════════════════
        var closingCostTxnIds = new List<TransactionId>();
        // Keys ignore case, so "Title Fees" and "title fees" resolve to one category within this
        // call. The same cache is reused for the interest and escrow categories in STEP 3.5.
        var categoryCache = new Dictionary<string, CategoryId>(StringComparer.OrdinalIgnoreCase);

        foreach (var cost in cmd.ClosingCosts)
        {
            // Zero-amount costs create no transaction. The total below applies the same filter, so
            // the offset still equals the sum of the transactions actually created.
            if (cost.Amount == 0) continue;

            var categoryId = await FindOrCreateCategoryAsync(cost.CategoryName, categoryCache, ct);
            // Each cost is stored as a negative amount whatever its input sign, e.g. 1200 or -1200
            // both become -1200.
            var txnAmount = Money.FromCode(-Math.Abs(cost.Amount), cmd.CurrencyCode);

            var txn = Transaction.Create(account.Id, cmd.ClosingDate, txnAmount, cost.Description);
            // A blank CategoryName yields a null id, and the transaction is then left
            // uncategorized.
            if (categoryId != null) txn.Categorize(categoryId);
            txn.Clear();
            txn.Reconcile(); // Already reconciled
            // The ids are collected for logging only; they are not added to the reconciliation in
            // STEP 4.
            closingCostTxnIds.Add(txn.Id);

            await _transactionRepository.AddAsync(txn, ct);

            _logger?.LogDebug("CompleteMortgageWizard: Created closing cost txn: {Desc} = {Amount}",
                cost.Description, txnAmount.Amount);
        }

        // Offset transaction for closing costs
        var closingCostTotal = cmd.ClosingCosts.Count > 0
            ? cmd.ClosingCosts.Where(c => c.Amount != 0).Sum(c => Math.Abs(c.Amount))
            : 0m;

        // Sums absolute values, so costs of 1200 and 800 create -1200 and -800 transactions plus
        // one +2000 offset, netting to zero. When every cost is zero or the list is empty, no
        // offset is created.
        if (closingCostTotal > 0)
        {
            var offsetAmount = Money.FromCode(closingCostTotal, cmd.CurrencyCode);
            // Positive = paid to lender (credit), nets against debit txns → opening balance only
            var offsetTxn = Transaction.Create(account.Id, cmd.ClosingDate, offsetAmount, "Closing Costs Paid at Settlement");
            offsetTxn.Clear();
            offsetTxn.Reconcile();
            // The offset id joins the same list, so the count logged below includes it: two costs
            // give a count of 3.
            closingCostTxnIds.Add(offsetTxn.Id);
            await _transactionRepository.AddAsync(offsetTxn, ct);

            _logger?.LogInformation("CompleteMortgageWizard: Created closing cost offset txn for +{Amount} (nets to zero)", closingCostTotal);
        }

        _logger?.LogInformation("CompleteMortgageWizard: Created {Count} closing cost transactions + offset (all Reconciled)", closingCostTxnIds.Count);

        // ══════════════════════════════════════════════════════════════
        // STEP 3.5: Create prior servicer payment transactions — ALL RECONCILED
        // Part of the same LoanGroup so they stay hidden from reconciliation
        // ══════════════════════════════════════════════════════════════
        var priorServicerTxnIds = new List<TransactionId>();
        var ps = cmd.PriorServicerPayment;

        if (ps != null)
        {
            // A fresh Guid per run; the tag built from it is written into the memo of each
            // transaction in this group, which is the only link between them.
            var loanGroupId = Guid.NewGuid();
            var loanGroupTag = $"[LoanGroup:{loanGroupId}]";

            // Total payment (positive = money leaving account, reduces debt)
            var paymentAmount = Money.FromCode(Math.Abs(ps.FullPaymentAmount), cmd.CurrencyCode);
            // The payment is dated at the prior payment date rather than the closing date, uses
            // the servicer name as its description, and is stored as the absolute full amount.
            var paymentTxn = Transaction.Create(account.Id, ps.PaymentDate, paymentAmount, ps.ServicerName);
            paymentTxn.UpdateMemo($"Loan payment {loanGroupTag}");
            paymentTxn.Clear();
            paymentTxn.Reconcile(); // Part of group — hidden from reconciliation
            priorServicerTxnIds.Add(paymentTxn.Id);
            await _transactionRepository.AddAsync(paymentTxn, ct);

            _logger?.LogDebug("CompleteMortgageWizard: Prior servicer payment txn: {Amt} on {Date}, LoanGroup={LG}",
                paymentAmount.Amount, ps.PaymentDate, loanGroupId);

            // Interest charge — negative (increases liability debt, affects principal-only balance)
            if (ps.InterestAmount != 0)
            {
                // "Mortgage Interest" contains "interest", so if it has to be created it gets the
                // Expense type.
                var interestCategoryId = await FindOrCreateCategoryAsync("Mortgage Interest", categoryCache, ct);
                // The interest charge is negative whatever its input sign, which offsets part of
                // the positive payment above.
                var interestAmount = Money.FromCode(-Math.Abs(ps.InterestAmount), cmd.CurrencyCode);
                var interestTxn = Transaction.Create(account.Id, ps.PaymentDate, interestAmount, "Interest Charge");
                interestTxn.UpdateMemo($"Interest portion {loanGroupTag}");
                if (interestCategoryId != null) interestTxn.Categorize(interestCategoryId);
                interestTxn.Clear();
                interestTxn.Reconcile(); // Part of group — hidden from reconciliation
                priorServicerTxnIds.Add(interestTxn.Id);
                await _transactionRepository.AddAsync(interestTxn, ct);

                _logger?.LogDebug("CompleteMortgageWizard: Prior servicer interest txn: {Amt}", interestAmount.Amount);
            }

            // Escrow payment — negative
            if (ps.EscrowAmount != 0)
            {
                // "Escrow Deposit" contains "escrow" and not "interest", so a newly created
                // category gets the Asset type.
                var escrowCategoryId = await FindOrCreateCategoryAsync("Escrow Deposit", categoryCache, ct);
                var escrowAmount = Money.FromCode(-Math.Abs(ps.EscrowAmount), cmd.CurrencyCode);
                var escrowTxn = Transaction.Create(account.Id, ps.PaymentDate, escrowAmount, "Escrow Payment");
                escrowTxn.UpdateMemo($"Escrow portion {loanGroupTag}");
                if (escrowCategoryId != null) escrowTxn.Categorize(escrowCategoryId);
                escrowTxn.Clear();
                escrowTxn.Reconcile(); // Part of group — hidden from reconciliation
                priorServicerTxnIds.Add(escrowTxn.Id);
                await _transactionRepository.AddAsync(escrowTxn, ct);

                _logger?.LogDebug("CompleteMortgageWizard: Prior servicer escrow txn: {Amt}", escrowAmount.Amount);
            }

            // With zero interest and zero escrow the group holds only the payment, so the count is
            // 1.
            _logger?.LogInformation("CompleteMortgageWizard: Created prior servicer payment LoanGroup {LG} with {Count} transactions (all Reconciled)",
                loanGroupId, priorServicerTxnIds.Count);
        }

        // ══════════════════════════════════════════════════════════════
        // STEP 4: Auto-create first reconciliation if statement data provided
        // ══════════════════════════════════════════════════════════════
        if (cmd.HasStatement && cmd.StatementDate.HasValue && cmd.StatementUPB.HasValue)
        {
            // Runs only when HasStatement is true and both StatementDate and StatementUPB are
            // present; otherwise no reconciliation is created. The statement UPB is negated like
            // the opening balance, e.g. 249700 becomes -249700, and the beginning balance is the
            // opening balance computed in STEP 1.
            var statementBalance = Money.FromCode(-Math.Abs(cmd.StatementUPB.Value), cmd.CurrencyCode);
            var beginningBalance = Money.FromCode(openingBalance, cmd.CurrencyCode);

            _logger?.LogDebug("CompleteMortgageWizard: Auto-reconcile: StatementBal={SB}, BeginBal={BB}",
                statementBalance.Amount, beginningBalance.Amount);

            var loanRec = RenlaRa.Domain.Reconciliation.Reconciliation.Start(
                account.Id,
                cmd.StatementDate.Value,
                statementBalance,
                beginningBalance);

            // Mark prior servicer transactions as reconciled
            if (priorServicerTxnIds.Count > 0)
            {
                // Only the prior servicer transactions are attached; the closing cost transactions
                // are reconciled on their own flags but are not listed in this reconciliation.
                foreach (var txnId in priorServicerTxnIds)
                    loanRec.AddReconciledTransaction(txnId.Value);
            }

            // Completed immediately, so the reconciliation is stored in its finished state with no
            // open step.
            loanRec.Complete();
            await _reconciliationRepository.AddAsync(loanRec, ct);

            _logger?.LogInformation(
                "CompleteMortgageWizard: Auto-reconciled first statement dated {Date}, ReconciliationId={RecId}, ReconciledTxns={TxnCount}",
                cmd.StatementDate.Value, loanRec.Id.Value, priorServicerTxnIds.Count);
        }

        // ══════════════════════════════════════════════════════════════
        // STEP 5: Recalculate current balance
        // ══════════════════════════════════════════════════════════════
        var allTxnSum = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            account.Id, DateOnly.MinValue, DateOnly.MaxValue, ct);

        // Include closing cost transactions (they're already in the DB, but the
        // query sum may not include them if the transaction repo flush hasn't happened)
        var closingCostSum = cmd.ClosingCosts.Count > 0
            ? cmd.ClosingCosts.Where(c => c.Amount != 0).Sum(c => -Math.Abs(c.Amount))
            : 0m;

        // Prior servicer payment transactions are part of the loan group (reconciled).
        // Calculate their impact on balance directly since they're excluded from the query sum.
        var priorServicerBalanceImpact = 0m;
        // Uses the same absolute values the transactions were built from, so a zero interest or
        // escrow amount subtracts nothing. This matches the skipped transaction for that part.
        if (ps != null)
        {
            // paymentTxn is positive (reduces debt), interest/escrow txns are negative (increase debt)
            priorServicerBalanceImpact =
                Math.Abs(ps.FullPaymentAmount)
                - Math.Abs(ps.InterestAmount)
                - Math.Abs(ps.EscrowAmount);
        }

        // Worked example: closing costs of 3000 and 2000 give closingCostSum = -5000. A prior
        // payment of 2500 with 1800 interest and 400 escrow gives an impact of 2500 - 1800 - 400 =
        // 300. Both are added to the repository sum, along with the +5000 offset from step 3.
        var totalBalanceImpact = allTxnSum + closingCostSum + closingCostTotal + priorServicerBalanceImpact;
        // OpeningBalance here is the value just set in STEP 2, so the result is the negated loan
        // amount plus all impacts. The currency comes from the account, not from CurrencyCode.
        var newBalance = new Money(account.OpeningBalance.Amount + totalBalanceImpact, account.Currency);

        _logger?.LogDebug(
            "CompleteMortgageWizard: Balance recalc: OpeningBal={OB} + TxnSum={Sum} + ClosingCosts={CC} + PriorPmt={PP} = {NB}",
            account.OpeningBalance.Amount, allTxnSum, closingCostSum, priorServicerBalanceImpact, newBalance.Amount);

        // The balance is set before saving, so this single SaveChangesAsync persists it together
        // with everything added above; if saving throws, no Id is returned.
        account.UpdateBalance(newBalance);
        await _unitOfWork.SaveChangesAsync(ct);

        _logger?.LogInformation(
            "CompleteMortgageWizard: === WIZARD COMPLETE === AccountId={Id}, FinalOpeningBalance={OB}, FinalCurrentBalance={CB}",
            account.Id.Value, account.OpeningBalance.Amount, account.CurrentBalance.Amount);

        // Returns the Guid inside the strongly typed AccountId, which is the same value as
        // ExistingAccountId when an existing account was used.
        return account.Id.Value;
    }

    /// <summary>
    /// Finds an existing category by name or creates a new one if it doesn't exist.
    /// Uses a local cache to avoid repeated lookups within the same command execution.
    /// </summary>
    private async Task<CategoryId?> FindOrCreateCategoryAsync(
        string categoryName, Dictionary<string, CategoryId> cache, CancellationToken ct)
    {
        // Blank or whitespace names return null without touching the cache or the repository, so
        // the caller skips categorization.
        if (string.IsNullOrWhiteSpace(categoryName)) return null;

        // Check cache first
        if (cache.TryGetValue(categoryName, out var cachedId))
            return cachedId;

        // Look up in repository
        var existing = await _categoryRepository.GetByNameAsync(categoryName, ct);
        // A name found in the repository is cached under the requested spelling, and the cache's
        // case-insensitive comparer lets other casings hit it later.
        if (existing != null)
        {
            cache[categoryName] = existing.Id;
            return existing.Id;
        }

        // Create new category with appropriate type based on name
        var categoryType = InferMortgageCategoryType(categoryName);
        // The category is created at the root with a type inferred from its name.
        var newCategory = Category.CreateRoot(categoryName, categoryType);
        await _categoryRepository.AddAsync(newCategory, ct);
        // Caching the new Id means a later request for the same name in this run returns it
        // without calling GetByNameAsync or AddAsync again.
        cache[categoryName] = newCategory.Id;

        _logger?.LogInformation(
            "CompleteMortgageWizard: Created category '{Name}' with type {Type}",
            categoryName, categoryType);

        return newCategory.Id;
    }

    /// <summary>
    /// Infers an appropriate category type based on the category name.
    /// Escrow → Asset, everything else (interest included) → Expense.
    /// </summary>
    private static CategoryType InferMortgageCategoryType(string categoryName)
    {
        // Invariant lowercasing keeps the match independent of the current culture. Interest is
        // tested before escrow, so "Escrow Interest" becomes Expense.
        var lower = categoryName.ToLowerInvariant();

        if (lower.Contains("interest"))
            return CategoryType.Expense;

        // Reached only for names without "interest", e.g. "Escrow Deposit" becomes Asset.
        if (lower.Contains("escrow"))
            return CategoryType.Asset;

        // All other names, such as "Title Insurance" or "Appraisal Fee", become Expense.
        return CategoryType.Expense;
    }
}
