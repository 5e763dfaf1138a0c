/*
 * Records a customer payment against one or more invoices and ties it to a bank transaction.
 * Handle first checks the command's amounts and options, then loads every allocated invoice and
 * checks that each can take its share. Depending on the transaction option, it either builds a new
 * deposit transaction with one split per allocation and per other line, or attaches the
 * allocations to an existing transaction, noting which split belongs to which invoice. It then
 * records a payment and an activity entry on each invoice using that transaction and split, and
 * saves once at the end.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Invoices.Commands.ReceivePayment;

public class ReceivePaymentCommandHandler : IRequestHandler<ReceivePaymentCommand, ReceivePaymentResult>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ReceivePaymentCommandHandler(
        IInvoiceRepository invoiceRepository,
        IInvoiceActivityRepository activityRepository,
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// All command checks run before any repository call, and all invoice checks run before any
    /// transaction is built or changed.
    /// </summary>
    public async Task<ReceivePaymentResult> Handle(ReceivePaymentCommand command, CancellationToken cancellationToken)
    {
        if (command.Allocations.Count == 0 && command.OtherLines.Count == 0)
        {
            throw new ValidationException(
                nameof(command.Allocations),
                "At least one invoice allocation is required.");
        }

        // Other lines only become splits in the create-new branch below, so any other option that
        // carries other lines is refused here.
        if (command.OtherLines.Count > 0 && command.TransactionOption != ReceivePaymentTransactionOption.CreateNew)
        {
            throw new ValidationException(
                nameof(command.OtherLines),
                "Non-invoice deposit lines are only supported when creating a new deposit transaction.");
        }

        // Combined with the check above, a command holding other lines but no invoice allocations
        // is still refused.
        if (command.Allocations.Count == 0)
        {
            throw new ValidationException(
                nameof(command.Allocations),
                "At least one invoice allocation is required.");
        }

        foreach (var allocation in command.Allocations)
        {
            if (allocation.Amount <= 0)
            {
                throw new ValidationException(
                    nameof(allocation.Amount),
                    "Each allocation amount must be positive.");
            }
        }

        foreach (var other in command.OtherLines)
        {
            if (other.Amount <= 0)
            {
                throw new ValidationException(
                    nameof(other.Amount),
                    "Each other-line amount must be positive.");
            }
            // Because every other line must carry a category, the split built from it further down
            // always gets one.
            if (other.CategoryId is null)
            {
                throw new ValidationException(
                    nameof(other.CategoryId),
                    "Each other-line requires a category.");
            }
            if (other.Memo is not null && other.Memo.Length > 200)
            {
                throw new ValidationException(
                    nameof(other.Memo),
                    "Other-line memo cannot exceed 200 characters.");
            }
        }

        var totalAllocations = command.Allocations.Sum(a => a.Amount);
        var otherLinesTotal = command.OtherLines.Sum(o => o.Amount);
        var totalBalance = totalAllocations + otherLinesTotal;

        // Linking allows the allocations to fall short of the deposit but not to exceed it by more
        // than a cent. With a 500.00 deposit, allocations of 450.00 pass while 500.02 fail. Any
        // other option needs the totals to match within a cent either way, so 499.995 against
        // 500.00 passes.
        if (command.TransactionOption == ReceivePaymentTransactionOption.LinkExisting)
        {
            if (totalBalance - command.TotalAmount > 0.01m)
            {
                throw new ValidationException(
                    nameof(command.TotalAmount),
                    $"Allocations ({totalBalance:C}) cannot exceed the linked deposit ({command.TotalAmount:C}).");
            }
        }
        else if (Math.Abs(totalBalance - command.TotalAmount) > 0.01m)
        {
            throw new ValidationException(
                nameof(command.TotalAmount),
                $"Allocations plus other lines ({totalBalance:C}) must equal total amount ({command.TotalAmount:C}).");
        }

        // The lookup is keyed by the raw Guid so each allocation can be matched to its loaded
        // invoice. An id the repository did not return leads to NotFoundException below.
        var invoiceIds = command.Allocations.Select(a => new InvoiceId(a.InvoiceId)).ToList();
        var invoices = await _invoiceRepository.GetByIdsAsync(invoiceIds, cancellationToken);
        var invoiceLookup = invoices.ToDictionary(i => i.Id.Value);

        foreach (var allocation in command.Allocations)
        {
            if (!invoiceLookup.TryGetValue(allocation.InvoiceId, out var invoice))
            {
                throw new NotFoundException(nameof(Invoice), allocation.InvoiceId);
            }

            if (!invoice.CanAcceptPayment)
            {
                throw new ValidationException(
                    nameof(Invoice),
                    $"Invoice {invoice.InvoiceNumber} cannot accept payments.");
            }

            // Unlike the totals check, this comparison has no cent tolerance, and each allocation
            // is compared with the invoice's balance on its own.
            if (allocation.Amount > invoice.AmountDue.Amount)
            {
                throw new ValidationException(
                    nameof(allocation.Amount),
                    $"Allocation ({allocation.Amount:C}) exceeds balance due ({invoice.AmountDue.Amount:C}) for {invoice.InvoiceNumber}.");
            }
        }

        // This stays null when no transaction is created or linked, for example CreateNew without
        // a deposit account or LinkExisting without a linked id. Payments are then recorded
        // without a transaction.
        TransactionId? metadataTransactionId = null;
        // Despite its name, the keys are invoice Guids and the values are the split created or
        // matched for that invoice.
        var categoryLinksBySplitId = new Dictionary<Guid, SplitId>();

        if (command.TransactionOption == ReceivePaymentTransactionOption.CreateNew && command.DepositAccountId is not null)
        {
            var account = await _accountRepository.GetByIdAsync(new AccountId(command.DepositAccountId.Value), cancellationToken);
            if (account is null)
            {
                throw new NotFoundException("Account", command.DepositAccountId.Value);
            }

            var description = "Payment Received";
            // The transaction amount is the command total, which the check above tied to the sum
            // of allocations and other lines, so the splits added next add up to it within a cent.
            // The memo lists each allocated invoice's number, separated by commas.
            var transaction = Transaction.Create(
                account.Id,
                DateOnly.FromDateTime(command.PaymentDate),
                Money.USD(command.TotalAmount),
                description,
                memo: $"Payment received - {string.Join(", ", command.Allocations.Select(a => invoiceLookup[a.InvoiceId].InvoiceNumber))}");

            foreach (var allocation in command.Allocations)
            {
                var invoice = invoiceLookup[allocation.InvoiceId];
                var split = transaction.AddSplit(Money.USD(allocation.Amount), invoice.PrimaryIncomeCategoryId, $"Invoice {invoice.InvoiceNumber}");
                categoryLinksBySplitId[allocation.InvoiceId] = split.Id;
            }

            foreach (var other in command.OtherLines)
            {
                transaction.AddSplit(Money.USD(other.Amount), other.CategoryId is { } de ? new CategoryId(de) : null, other.Memo);
            }

            await _transactionRepository.AddAsync(transaction, cancellationToken);
            metadataTransactionId = transaction.Id;
        }
        else if (command.TransactionOption == ReceivePaymentTransactionOption.LinkExisting && command.LinkedTransactionId is not null)
        {
            var existingTransaction = await _transactionRepository.GetByIdAsync(new TransactionId(command.LinkedTransactionId.Value), cancellationToken);
            if (existingTransaction == null)
            {
                throw new NotFoundException("Transaction", command.LinkedTransactionId.Value);
            }

            metadataTransactionId = existingTransaction.Id;

            // An unsplit deposit is broken into one split per allocation, and whatever the
            // allocations leave uncovered goes to an uncategorized split.
            if (!existingTransaction.IsSplit)
            {
                foreach (var allocation in command.Allocations)
                {
                    var invoice = invoiceLookup[allocation.InvoiceId];
                    var split = existingTransaction.AddSplit(Money.USD(allocation.Amount), invoice.PrimaryIncomeCategoryId, $"Invoice {invoice.InvoiceNumber}");
                    categoryLinksBySplitId[allocation.InvoiceId] = split.Id;
                }

                // The remainder uses the stored transaction amount, not the command total. A
                // 1,000.00 deposit with 750.00 allocated gets a 250.00 split, while a remainder of
                // a cent or less gets none.
                var remainder = existingTransaction.Amount.Amount - totalAllocations;
                if (remainder > 0.01m)
                {
                    existingTransaction.AddSplit(Money.USD(remainder), null, "Not related to invoice");
                }

                await _transactionRepository.UpdateAsync(existingTransaction, cancellationToken);
            }
            else
            {
                // Each matched split is removed from this working copy, so two allocations of the
                // same amount claim different splits. With splits of 300, 300 and 400 and two
                // allocations of 300, the allocations link to the first two splits. An allocation
                // with no split within a cent gets no split link.
                var remainingSplits = existingTransaction.Splits.ToList();
                bool categoryUpdated = false;
                foreach (var allocation in command.Allocations)
                {
                    var matchingSplit = remainingSplits.FirstOrDefault(s => Math.Abs(s.Amount.Amount - allocation.Amount) < 0.01m);
                    if (matchingSplit != null)
                    {
                        categoryLinksBySplitId[allocation.InvoiceId] = matchingSplit.Id;
                        remainingSplits.Remove(matchingSplit);

                        // Only an uncategorized split takes the invoice's income category; an
                        // existing category is kept. The transaction is updated only if some
                        // category was filled in.
                        if (matchingSplit.CategoryId == null)
                        {
                            var invoice = invoiceLookup[allocation.InvoiceId];
                            if (invoice.PrimaryIncomeCategoryId != null)
                            {
                                matchingSplit.SetCategory(invoice.PrimaryIncomeCategoryId);
                                categoryUpdated = true;
                            }
                        }
                    }
                }

                if (categoryUpdated)
                {
                    await _transactionRepository.UpdateAsync(existingTransaction, cancellationToken);
                }
            }
        }

        // Record payments on invoices
        var paymentIds = new List<Guid>();
        foreach (var allocation in command.Allocations)
        {
            var invoice = invoiceLookup[allocation.InvoiceId];
            // When no split was linked for this invoice, linkedSplitId keeps its default value and
            // is passed on as is.
            categoryLinksBySplitId.TryGetValue(allocation.InvoiceId, out var linkedSplitId);
            var payment = invoice.RecordPaymentWithDetails(
                Money.USD(allocation.Amount),
                command.PaymentDate,
                command.Method,
                command.ReferenceNumber,
                metadataTransactionId,
                linkedSplitId,
                command.Notes);
            paymentIds.Add(payment.Id.Value);

            // Record activity
            var activity = InvoiceActivity.RecordPayment(
                invoice.Id,
                allocation.Amount,
                invoice.AmountDue.Amount);
            await _activityRepository.AddAsync(activity, cancellationToken);

            await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        }

        // This is the handler's only save. It is reached after every invoice, activity and
        // transaction change above has been handed to its repository.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // TransactionId is null when no transaction was created or linked.
        return new ReceivePaymentResult
        {
            PaymentIds = paymentIds,
            TransactionId = metadataTransactionId?.Value
        };
    }
}
