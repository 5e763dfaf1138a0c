/*
 * Tests AdvancedReconciliationViewModel over a SQLite company file. It covers three cases: manual
 * match and unmatch moving the cleared balance, saved charge and interest categories surviving the
 * category load, and auto-match changing Matches only on the thread that runs it. OnOneThread and
 * QueueContext give the last test a single-threaded synchronization context. Its pump runs posted
 * continuations on one thread until the body's task ends, as a UI thread would.
 */
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class AdvancedReconciliationTests
{
    [Fact]
    public async Task Manual_match_and_unmatch_update_the_cleared_balance_and_completion()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var vm = new AdvancedReconciliationViewModel(file.Mediator, new ReconciliationMatchingEngine());
        // The beginning balance of 1000 minus the 42 wire gives the statement balance of 958, so
        // the one match on its own balances the statement.
        var session = new ReconciliationSessionData
        {
            AccountId = Guid.NewGuid(), StatementDate = new DateTime(2026, 1, 31),
            BeginningBalance = 1000m, StatementBalance = 958m
        };
        // A wire the bank posted weeks after the ledger entry, so auto-match leaves both apart.
        var statementLine = new ParsedStatementTransaction
        {
            Index = 1, Date = new DateOnly(2026, 1, 30), Description = "WIRE OUT REF 7731", Amount = -42m
        };
        var ledgerEntry = new ReconciliationTransactionViewModel(new ReconciliationTransactionDto
        {
            Id = Guid.NewGuid(), Date = new DateOnly(2026, 1, 2), Payee = "Landlord", Amount = -42m,
            CategoryName = "", Status = "Cleared"
        });
        // There is no match after initialising, so the balances checked below come from the manual
        // match only.
        await vm.InitializeAsync(session, Guid.Empty, [statementLine], [ledgerEntry]);
        Assert.Empty(vm.Matches);

        vm.SelectedStatementTransaction = vm.StatementTransactions[0];
        vm.SelectedRegisterTransaction = vm.RegisterTransactions[0];
        vm.MatchSelectedCommand.Execute(null);

        // 1000 + (−42) = 958 equals the statement balance and no statement line is left unmatched,
        // so completion is allowed.
        Assert.Equal(958m, vm.ClearedBalance);
        Assert.False(vm.HasUnresolvedMissing);
        Assert.True(vm.CanComplete);

        // Unmatching by the statement row returns the cleared balance to 1000, leaves the line
        // unresolved and blocks completion.
        vm.UnmatchCommand.Execute(vm.StatementTransactions[0]);

        Assert.Equal(1000m, vm.ClearedBalance);
        Assert.True(vm.HasUnresolvedMissing);
        Assert.False(vm.CanComplete);
    }

    [Fact]
    public async Task Charge_categories_saved_in_the_session_are_kept_when_categories_load()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        await file.Mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Bank Fees", Type = CategoryType.Expense }));
        await file.Mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Interest Income", Type = CategoryType.Income }));
        var saved = await file.Mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Office", Type = CategoryType.Expense }));
        var session = new ReconciliationSessionData
        {
            AccountId = Guid.NewGuid(), StatementDate = new DateTime(2026, 1, 31),
            ServiceChargeAmount = 5m, ServiceChargeCategoryId = saved,
            InterestEarnedAmount = 1m, InterestEarnedCategoryId = saved
        };
        var vm = new AdvancedReconciliationViewModel(file.Mediator, new ReconciliationMatchingEngine());

        await vm.InitializeAsync(session, Guid.Empty, [], []);
        // Categories fill after InitializeAsync returns. This loop waits up to 200 × 25 ms for the
        // list, then waits 100 ms more so that writes following the fill have happened before the
        // checks.
        for (var i = 0; i < 200 && vm.ChargesCategoryItems.Count == 0; i++)
            await Task.Delay(25);
        await Task.Delay(100);

        Assert.NotEmpty(vm.ChargesCategoryItems);
        // Both the view model's ids and the session object still hold saved after the list was
        // filled.
        Assert.Equal(saved, vm.ServiceChargeCategoryId);
        Assert.Equal(saved, vm.InterestEarnedCategoryId);
        Assert.Equal(saved, session.ServiceChargeCategoryId);
    }

    [Fact]
    public void Auto_match_changes_the_matches_on_the_thread_that_runs_it() => OnOneThread(async () =>
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        // The account's only transaction matches the statement line on date and amount, and 1000 −
        // 50 = 950 matches the statement balance.
        var account = await file.Mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking, FinancialClass = FinancialClass.Asset,
            InstitutionName = "Bank", OpeningBalance = 1000m, OpeningDate = new DateOnly(2026, 1, 1)
        }));
        await file.Mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = account, Date = new DateOnly(2026, 1, 10), Amount = -50m, Payee = "Fuel", AutoCategorize = false
        }));
        var vm = new AdvancedReconciliationViewModel(file.Mediator, new ReconciliationMatchingEngine());
        var session = new ReconciliationSessionData
        {
            AccountId = account, StatementDate = new DateTime(2026, 1, 31), BeginningBalance = 1000m, StatementBalance = 950m
        };
        var statementLine = new ParsedStatementTransaction
        {
            Index = 1, Date = new DateOnly(2026, 1, 10), Description = "FUEL", Amount = -50m
        };
        await vm.InitializeAsync(session, Guid.Empty, [statementLine], []);
        var threads = new List<int>();
        // Records the thread of every change to Matches.
        vm.Matches.CollectionChanged += (_, _) => threads.Add(Environment.CurrentManagedThreadId);

        await vm.AutoMatchCommand.ExecuteAsync(null);

        Assert.Single(vm.Matches);
        // Each recorded thread is the one running the body, which is the pump thread that
        // OnOneThread set up.
        Assert.All(threads, thread => Assert.Equal(Environment.CurrentManagedThreadId, thread));
    });

    /// <summary>
    /// Runs the body on a thread of its own where every await resumes, as a screen's commands run
    /// on the UI thread.
    /// </summary>
    private static void OnOneThread(Func<Task> body)
    {
        Exception? failure = null;
        var thread = new Thread(() =>
        {
            // Holds the continuations posted to the context; the loop below runs them one by one
            // on this thread.
            var queue = new BlockingCollection<(SendOrPostCallback Callback, object? State)>();
            SynchronizationContext.SetSynchronizationContext(new QueueContext(queue));
            // Runs the body up to its first incomplete await; the rest of it arrives through the
            // queue.
            var task = body();
            // When the body's task ends, whether it succeeds or fails, CompleteAdding ends the
            // loop. This continuation runs on the thread pool and not through the queue, so it can
            // end the loop while this thread is blocked waiting for work.
            task.ContinueWith(_ => queue.CompleteAdding(), TaskScheduler.Default);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
                callback(state);
            // A faulted task wraps its exception in an AggregateException; the first inner
            // exception is kept.
            failure = task.Exception?.InnerException;
        });
        thread.Start();
        thread.Join();
        // Rethrows on the test thread with the original stack trace.
        if (failure != null)
            ExceptionDispatchInfo.Throw(failure);
    }

    private sealed class QueueContext(BlockingCollection<(SendOrPostCallback, object?)> queue) : SynchronizationContext
    {
        // Work posted after the body has finished is dropped.
        public override void Post(SendOrPostCallback d, object? state)
        {
            // Add throws InvalidOperationException once CompleteAdding has run.
            try { queue.Add((d, state)); }
            catch (InvalidOperationException) { }
        }
    }
}
