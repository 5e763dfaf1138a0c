/*
 * Creates real transactions from scheduled ones that are due as of a given date, for every ready
 * schedule or for just one. Each schedule is looped until it is no longer due, with a cap of 100
 * occurrences per run, so a schedule that has fallen behind catches up. A failing schedule is
 * caught, counted and recorded, and the others still run. All added transactions and schedule
 * updates are committed by one SaveChangesAsync at the end, and the counts and ids are returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Scheduling.Commands.GenerateScheduledTransactions;

/// <summary>
/// Handles generating transactions from due scheduled transactions.
/// </summary>
public class GenerateScheduledTransactionsCommandHandler : IRequestHandler<GenerateScheduledTransactionsCommand, GenerateScheduledTransactionsResult>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GenerateScheduledTransactionsCommandHandler> _logger;

    public GenerateScheduledTransactionsCommandHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<GenerateScheduledTransactionsCommandHandler> logger)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<GenerateScheduledTransactionsResult> Handle(
        GenerateScheduledTransactionsCommand command,
        CancellationToken cancellationToken)
    {
        // With no date given, DateTime.Today uses the server's local date.
        var asOfDate = command.AsOfDate ?? DateOnly.FromDateTime(DateTime.Today);
        var generatedIds = new List<Guid>();
        var errors = new List<string>();
        var schedulesProcessed = 0;
        var schedulesWithErrors = 0;

        // Get all scheduled transactions ready for generation
        var dueSchedules = (await _scheduledTransactionRepository.GetReadyToGenerateAsync(asOfDate, cancellationToken))
            .Where(s => command.ScheduleId is null || s.Id.Value == command.ScheduleId).ToList();

        _logger.LogInformation(
            "Found {Count} scheduled transactions ready to generate as of {Date}",
            dueSchedules.Count,
            asOfDate);

        foreach (var schedule in dueSchedules)
        {
            schedulesProcessed++;

            try
            {
                var transactionIds = await GenerateTransactionsForScheduleAsync(schedule, asOfDate, cancellationToken);
                generatedIds.AddRange(transactionIds);
            }
            catch (Exception ex)
            {
                // SchedulesWithErrors rises by one per failing schedule, however many occurrences
                // were generated for it before the exception.
                schedulesWithErrors++;
                var error = $"Error generating transaction for schedule {schedule.Id.Value}: {ex.Message}";
                errors.Add(error);
                _logger.LogError(ex, "Error generating transaction for schedule {ScheduleId}", schedule.Id.Value);
            }
        }

        // Nothing is persisted until this single save; if it throws, the exception propagates and
        // no result is returned.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Generated {TransactionCount} transactions from {ScheduleCount} schedules ({ErrorCount} errors)",
            generatedIds.Count,
            schedulesProcessed,
            schedulesWithErrors);

        return new GenerateScheduledTransactionsResult
        {
            TransactionsGenerated = generatedIds.Count,
            SchedulesProcessed = schedulesProcessed,
            SchedulesWithErrors = schedulesWithErrors,
            GeneratedTransactionIds = generatedIds,
            Errors = errors
        };
    }

    private async Task<List<Guid>> GenerateTransactionsForScheduleAsync(
        ScheduledTransaction schedule,
        DateOnly asOfDate,
        CancellationToken cancellationToken)
    {
        var generatedIds = new List<Guid>();

        // Get the account for currency
        var account = await _accountRepository.GetByIdAsync(schedule.AccountId, cancellationToken);
        if (account == null)
        {
            // This exception is caught in Handle and counted as that schedule's error.
            throw new InvalidOperationException($"Account {schedule.AccountId.Value} not found for schedule {schedule.Id.Value}");
        }

        // Generate all due transactions for this schedule
        // A schedule might be behind and have multiple occurrences due
        var maxIterations = 100; // Safety limit
        var iterations = 0;

        // ShouldGenerateOn is checked again on every pass because RecordGeneration moves
        // NextDueDate forward. If three occurrences are due, three transactions are created; once
        // the cap of 100 is reached, any due occurrences left wait for a later run.
        while (schedule.ShouldGenerateOn(asOfDate) && iterations < maxIterations)
        {
            iterations++;

            // Create the transaction
            var transaction = CreateTransactionFromSchedule(schedule, account);
            // The transaction is built from the current NextDueDate, so it has to be created
            // before RecordGeneration advances that date; otherwise it would be dated at the next
            // occurrence.
            await _transactionRepository.AddAsync(transaction, cancellationToken);

            // Record the generation and advance to next date
            schedule.RecordGeneration(schedule.NextDueDate);
            await _scheduledTransactionRepository.UpdateAsync(schedule, cancellationToken);

            generatedIds.Add(transaction.Id.Value);

            // LastGeneratedDate is read after RecordGeneration, so it shows the date just
            // generated.
            _logger.LogDebug(
                "Generated transaction {TransactionId} from schedule {ScheduleId} for date {Date}",
                transaction.Id.Value,
                schedule.Id.Value,
                schedule.LastGeneratedDate);
        }

        return generatedIds;
    }

    private static Transaction CreateTransactionFromSchedule(ScheduledTransaction schedule, Account account)
    {
        // The transaction copies the schedule's account, due date, Money amount, payee and memo.
        var transaction = Transaction.Create(
            schedule.AccountId,
            schedule.NextDueDate,
            schedule.Amount,
            schedule.Payee,
            memo: schedule.Memo);

        // Set category if specified
        if (schedule.CategoryId is not null)
        {
            // A category copied from a schedule is marked as a manual categorization.
            transaction.Categorize(schedule.CategoryId, CategorySource.Manual);
        }

        // Set business type if scheduled as business
        if (schedule.IsBusiness)
        {
            transaction.SetBusinessType(BusinessType.Business);
        }

        // Auto-clear if configured
        if (schedule.AutoPost)
        {
            // With AutoPost on, the new transaction is cleared at once.
            transaction.Clear();
        }

        return transaction;
    }
}
