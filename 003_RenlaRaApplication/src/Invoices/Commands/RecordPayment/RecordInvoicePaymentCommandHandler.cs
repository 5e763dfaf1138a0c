/*
 * Records one payment against an invoice, after loading the invoice with its line items and
 * checking that it can accept a payment of a positive amount no larger than what is still due. The
 * payment can be tied to a bank transaction in one of two ways: an existing transaction named in
 * the request is looked up and may be recategorized, or, when creation is requested and a deposit
 * account id is given, a new deposit transaction is built in that account. The invoice then
 * records the payment and an activity entry is added. All repository changes are committed
 * together by one SaveChangesAsync call, and then a DTO of the payment is returned.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Invoices.Commands.RecordPayment;

/// <summary>
/// Handler for recording an invoice payment.
/// </summary>
public class RecordInvoicePaymentCommandHandler : IRequestHandler<RecordInvoicePaymentCommand, InvoicePaymentDto>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RecordInvoicePaymentCommandHandler(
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

    public async Task<InvoicePaymentDto> Handle(RecordInvoicePaymentCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(new InvoiceId(request.InvoiceId), cancellationToken);
        if (invoice == null)
        {
            throw new Common.Exceptions.NotFoundException("Invoice", request.InvoiceId);
        }

        // Checked before the amount, so an invoice in a non-payable status is rejected even when
        // the amount is also invalid.
        if (!invoice.CanAcceptPayment)
        {
            throw new Common.Exceptions.ValidationException("Status", "Invoice cannot accept payments in its current status.");
        }

        if (request.Amount <= 0)
        {
            throw new Common.Exceptions.ValidationException("Amount", "Payment amount must be positive.");
        }

        // Only the numeric part of AmountDue is compared, so overpayment is refused: with 100.00
        // due, a request for 100.00 passes and one for 100.01 fails.
        if (request.Amount > invoice.AmountDue.Amount)
        {
            throw new Common.Exceptions.ValidationException("Amount", "Payment amount cannot exceed amount due.");
        }

        // Stays null when neither branch runs, including when CreateTransaction is true but no
        // deposit account id is given; the payment is then recorded with no linked transaction.
        TransactionId? linkedTransactionId = null;

        // Option 1: Link to existing transaction
        if (request.LinkedTransactionId.HasValue)
        {
            var existingTransaction = await _transactionRepository.GetByIdAsync(
                new TransactionId(request.LinkedTransactionId.Value), cancellationToken);
            
            if (existingTransaction == null)
            {
                throw new Common.Exceptions.NotFoundException("Transaction", request.LinkedTransactionId.Value);
            }

            // Categorize the transaction as income if specified, or use invoice category
            var categoryToApply = request.CategoryId != null 
                ? new CategoryId(request.CategoryId.Value) 
                : existingTransaction.CategoryId == null 
                    ? invoice.PrimaryIncomeCategoryId 
                    : null;
            
            // An explicit request category always wins. Otherwise the invoice's primary income
            // category is used only if the transaction has no category yet, so an already
            // categorized transaction keeps its category and is not updated.
            if (categoryToApply != null)
            {
                existingTransaction.Categorize(categoryToApply, CategorySource.Manual);
                await _transactionRepository.UpdateAsync(existingTransaction, cancellationToken);
            }
            
            // The existing transaction's own id is used, not the raw request value, so the link
            // points at the entity that was actually found.
            linkedTransactionId = existingTransaction.Id;
        }
        // Option 2: Create new transaction
        else if (request.CreateTransaction && request.DepositAccountId.HasValue)
        {
            // An unknown deposit account throws NotFoundException before anything is created or
            // staged for this request.
            var depositAccount = await _accountRepository.GetByIdAsync(
                new AccountId(request.DepositAccountId.Value), cancellationToken);
            
            if (depositAccount == null)
            {
                throw new Common.Exceptions.NotFoundException("Account", request.DepositAccountId.Value);
            }

            // Create a deposit transaction directly
            var transaction = Transaction.Create(
                accountId: depositAccount.Id,
                date: DateOnly.FromDateTime(request.PaymentDate),
                amount: Money.USD(request.Amount),
                payeeName: $"Payment received - Invoice {invoice.InvoiceNumber}",
                code: null,
                memo: null);

            // Categorize as income
            var categoryToApply = request.CategoryId != null 
                ? new CategoryId(request.CategoryId.Value) 
                : invoice.PrimaryIncomeCategoryId;
            
            // A new transaction has no earlier category, so the invoice's primary income category
            // is the fallback whenever the request gives none; only when both are null does it
            // stay uncategorized.
            if (categoryToApply != null)
            {
                transaction.Categorize(categoryToApply, CategorySource.Manual);
            }

            // Only staged here; like the transaction update and the activity, it is persisted by
            // the single SaveChangesAsync below, together with the invoice changes.
            await _transactionRepository.AddAsync(transaction, cancellationToken);
            linkedTransactionId = transaction.Id;
        }

        // Record the payment on the invoice
        var payment = invoice.RecordPaymentWithDetails(
            amount: Money.USD(request.Amount),
            paymentDate: request.PaymentDate,
            method: request.Method,
            referenceNumber: request.ReferenceNumber,
            linkedTransactionId: linkedTransactionId,
            linkedSplitId: null,
            notes: request.Notes);

        // Create activity
        var activity = InvoiceActivity.RecordPayment(invoice.Id, request.Amount, invoice.AmountDue.Amount);
        // The remaining due passed here is read after RecordPaymentWithDetails has run on the
        // invoice.
        await _activityRepository.AddAsync(activity, cancellationToken);

        // Update invoice
        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Fields come from the payment entity returned by the invoice rather than from the
        // request, including its linked transaction id and the time it was recorded.
        return new InvoicePaymentDto
        {
            Id = payment.Id.Value,
            InvoiceId = payment.InvoiceId.Value,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount.Amount,
            Method = payment.Method,
            MethodDisplayName = payment.Method.GetDisplayName(),
            ReferenceNumber = payment.ReferenceNumber,
            LinkedTransactionId = payment.LinkedTransactionId?.Value,
            Notes = payment.Notes,
            RecordedAt = payment.RecordedAt
        };
    }
}
