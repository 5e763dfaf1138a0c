/*
 * Returns invoice payments from every invoice, filtered by date range, method and linked-only and
 * sorted as requested, with an optional customer filter on top. The repository returns the
 * filtered payments together with a total count and amount. The handler then loads the referenced
 * invoices and customers in batches to get invoice numbers and customer names. Because the
 * customer filter is not a repository filter, it is applied in memory. Deposit account names are
 * resolved one linked transaction at a time, attachment counts come from one batched call, and the
 * payments are then mapped to list items. The totals are recomputed only when the customer filter
 * is used.
 */
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Invoices.Queries.GetAllInvoicePayments;

public class GetAllInvoicePaymentsQueryHandler : IRequestHandler<GetAllInvoicePaymentsQuery, InvoicePaymentsResultDto>
{
    private readonly IInvoicePaymentRepository _paymentRepository;
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly RenlaRa.Domain.Accounts.IAccountRepository _accountRepository;
    private readonly IAttachmentRepository _attachmentRepository;

    public GetAllInvoicePaymentsQueryHandler(
        IInvoicePaymentRepository paymentRepository,
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository,
        ITransactionRepository transactionRepository,
        RenlaRa.Domain.Accounts.IAccountRepository accountRepository,
        IAttachmentRepository attachmentRepository)
    {
        _paymentRepository = paymentRepository;
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _attachmentRepository = attachmentRepository;
    }

    public async Task<InvoicePaymentsResultDto> Handle(GetAllInvoicePaymentsQuery query, CancellationToken cancellationToken)
    {
        // Get filtered payments using GetFilteredAsync
        var (payments, totalCount, totalAmount) = await _paymentRepository.GetFilteredAsync(
            query.StartDate,
            query.EndDate,
            invoiceId: null, // No specific invoice filter for cross-invoice query
            query.Method,
            query.LinkedOnly,
            query.SortBy,
            query.SortDescending,
            cancellationToken);

        // With no matching payments, an empty result with count and amount zero is returned, and
        // every lookup below is skipped.
        if (payments.Count == 0)
        {
            return new InvoicePaymentsResultDto([], 0, 0);
        }

        // Get unique invoice IDs from payments
        var invoiceIds = payments.Select(p => p.InvoiceId).Distinct().ToList();

        // Fetch invoices to get invoice numbers and customer IDs
        var invoices = await _invoiceRepository.GetByIdsAsync(invoiceIds, cancellationToken);
        // Payments whose invoice was not returned have no entry here. ToDictionary throws if the
        // same invoice id comes back twice.
        var invoiceLookup = invoices.ToDictionary(
            i => i.Id,
            i => (i.InvoiceNumber, i.CustomerId, i.IssueDate));

        // Get unique customer IDs
        var customerIds = invoiceLookup.Values.Select(v => v.CustomerId).Distinct().ToList();
        
        // Fetch customers
        var customers = await _customerRepository.GetByIdsAsync(customerIds, cancellationToken);
        // Maps customer id to name for resolving display names. A duplicate customer id would make
        // ToDictionary throw.
        var customerLookup = customers.ToDictionary(c => c.Id, c => c.Name);

        IEnumerable<InvoicePayment> filteredPayments = payments;

        // Apply customer filter manually since it's not part of GetFilteredAsync
        if (query.CustomerId.HasValue)
        {
            // A payment is kept only if its invoice was loaded and that invoice's CustomerId
            // matches. Payments whose invoice is missing are dropped.
            filteredPayments = payments.Where(p =>
            {
                if (invoiceLookup.TryGetValue(p.InvoiceId, out var invoiceInfo))
                {
                    return invoiceInfo.CustomerId?.Value == query.CustomerId.Value;
                }
                return false;
            });
        }

        // Materialized once so the lazy filter runs a single time. The list is reused for the
        // transaction ids, the attachment ids, the mapping and the totals.
        var filteredList = filteredPayments.ToList();

        // Get unique transaction IDs for deposit account lookup
        var transactionIds = filteredList
            .Where(p => p.LinkedTransactionId != null)
            .Select(p => p.LinkedTransactionId!.Value)
            .Distinct()
            .ToList();

        // Fetch transactions and their account names
        var accountNameLookup = new Dictionary<Guid, string>();
        // Makes one transaction query and one account query per distinct linked transaction. Two
        // payments sharing a transaction therefore trigger only one lookup. A transaction that is
        // not found gets no entry, so its deposit name ends up null. A found transaction whose
        // account is missing gets "Unknown".
        foreach (var txId in transactionIds)
        {
            var transaction = await _transactionRepository.GetByIdAsync(new TransactionId(txId), cancellationToken);
            if (transaction != null)
            {
                var account = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                accountNameLookup[txId] = account?.Name ?? "Unknown";
            }
        }

        // Get attachment counts for all payments
        var paymentIds = filteredList.Select(p => p.Id.Value).ToList();
        // Returns counts keyed by payment Guid. Payments absent from the result are treated as
        // having zero attachments below.
        var attachmentCounts = await _attachmentRepository.GetAttachmentCountsForEntitiesAsync(
            AttachmentEntityType.InvoicePayment,
            paymentIds,
            cancellationToken);

        // Map to DTOs
        var paymentDtos = filteredList.Select(payment =>
        {
            // If the invoice was not loaded, this is the default tuple: a null number, a null
            // customer and a default DateTime. That yields "Unknown", Guid.Empty and a default
            // InvoiceDate in the DTO.
            var invoiceInfo = invoiceLookup.GetValueOrDefault(payment.InvoiceId);
            var customerName = invoiceInfo.CustomerId != null
                ? customerLookup.GetValueOrDefault(invoiceInfo.CustomerId, "Unknown")
                : "Unknown";

            // Stays null both for unlinked payments and for linked ones whose transaction was not
            // found.
            var depositAccountName = payment.LinkedTransactionId != null
                ? accountNameLookup.GetValueOrDefault(payment.LinkedTransactionId.Value)
                : null;

            var attachmentCount = attachmentCounts.TryGetValue(payment.Id.Value, out var count) ? count : 0;

            return new InvoicePaymentListItemDto
            {
                PaymentId = payment.Id.Value,
                InvoiceId = payment.InvoiceId.Value,
                InvoiceNumber = invoiceInfo.InvoiceNumber ?? "Unknown",
                InvoiceDate = invoiceInfo.IssueDate,
                CustomerId = invoiceInfo.CustomerId?.Value ?? Guid.Empty,
                CustomerName = customerName,
                PaymentDate = payment.PaymentDate,
                Amount = payment.Amount.Amount,
                Method = payment.Method,
                MethodDisplayName = payment.Method.GetDisplayName(),
                ReferenceNumber = payment.ReferenceNumber,
                LinkedTransactionId = payment.LinkedTransactionId?.Value,
                DepositAccountName = depositAccountName,
                Notes = payment.Notes,
                RecordedAt = payment.RecordedAt,
                HasAttachments = attachmentCount > 0,
                AttachmentCount = attachmentCount
            };
        }).ToList();

        // The repository totals cover all customers, so with a customer filter they are recomputed
        // from the filtered list. For example, if the repository reports 10 payments totalling
        // 1000 and 3 of them, totalling 250, belong to the customer, the result is 3 and 250.
        var resultTotalCount = query.CustomerId.HasValue ? filteredList.Count : totalCount;
        var resultTotalAmount = query.CustomerId.HasValue
            ? filteredList.Sum(p => p.Amount.Amount)
            : totalAmount;

        return new InvoicePaymentsResultDto(paymentDtos, resultTotalCount, resultTotalAmount);
    }
}
