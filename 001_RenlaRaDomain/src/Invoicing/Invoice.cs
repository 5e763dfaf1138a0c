using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing.Events;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Invoicing;

/// <summary>
/// Aggregate root representing an invoice sent to a customer.
/// </summary>
public class Invoice : AggregateRoot<InvoiceId>
{
    private readonly List<InvoiceLineItem> _lineItems = new();
    private readonly List<InvoicePayment> _payments = new();

    /// <summary>
    /// Customer this invoice is billed to.
    /// </summary>
    public CustomerId CustomerId { get; private set; } = null!;

    /// <summary>
    /// Unique invoice number (user-defined or auto-generated).
    /// </summary>
    public string InvoiceNumber { get; private set; } = null!;

    /// <summary>
    /// Date the invoice was issued.
    /// </summary>
    public DateTime IssueDate { get; private set; }

    /// <summary>
    /// Date payment is due.
    /// </summary>
    public DateTime DueDate { get; private set; }

    /// <summary>
    /// Current status of the invoice.
    /// </summary>
    public InvoiceStatus Status { get; private set; }

    /// <summary>
    /// Optional notes visible to customer on invoice.
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Optional terms and conditions.
    /// </summary>
    public string? Terms { get; private set; }

    /// <summary>
    /// Tax rate applied (as percentage, e.g., 5.0 for 5%).
    /// Null means use the business default or no tax.
    /// </summary>
    public decimal? TaxRate { get; private set; }

    /// <summary>
    /// Whether tax is applicable to this invoice.
    /// Invoice-level gate: when false, no line item is taxed regardless of its
    /// own flag.
    /// </summary>
    public bool ApplyTax { get; private set; }

    /// <summary>
    /// Amount already paid against this invoice.
    /// </summary>
    public Money AmountPaid { get; private set; } = Money.USD(0);

    /// <summary>
    /// Date the invoice was sent to the customer (manual marker). Independent of
    /// Status / IssueDate: an invoice can be finalized without having been sent.
    /// A legacy invoice that was auto-marked Sent by the old MarkAsSent has a
    /// non-null value here, which the UI can treat as a migration artifact.
    /// </summary>
    public DateTime? SentDate { get; private set; }

    /// <summary>
    /// Date the invoice was fully paid.
    /// Set when status becomes Paid.
    /// </summary>
    public DateTime? PaidDate { get; private set; }

    /// <summary>
    /// Line items on the invoice.
    /// </summary>
    public IReadOnlyList<InvoiceLineItem> LineItems => _lineItems.AsReadOnly();

    /// <summary>
    /// Payments received against this invoice.
    /// </summary>
    public IReadOnlyList<InvoicePayment> Payments => _payments.AsReadOnly();

    /// <summary>
    /// Customer's reference number for this invoice (PO number, etc.).
    /// </summary>
    public string? CustomerReference { get; private set; }

    /// <summary>
    /// Reason for voiding.
    /// </summary>
    public string? VoidReason { get; private set; }

    /// <summary>
    /// Date invoice was voided.
    /// </summary>
    public DateTime? VoidedDate { get; private set; }

    /// <summary>
    /// Subtotal before tax — calculated from line items.
    /// </summary>
    public Money Subtotal => _lineItems.Count > 0
        ? _lineItems.Select(li => li.Amount).Sum()
        : Money.USD(0);

    /// <summary>
    /// Sum of every line marked IsTaxable — the base tax is computed on.
    /// </summary>
    public Money TaxableSubtotal => _lineItems.Count > 0
        ? _lineItems.Where(li => li.IsTaxable).Select(li => li.Amount).DefaultIfEmpty(Money.USD(0)).Aggregate((a, b) => a.Add(b))
        : Money.USD(0);

    /// <summary>
    /// Tax amount calculated on the taxable subtotal only. Zero when
    /// ApplyTax is off, the rate is unset, or no line is taxable.
    /// Uses Bankers Rounding (Law 2).
    /// </summary>
    public Money TaxAmount => ApplyTax && TaxRate.HasValue && TaxRate.Value != 0
        ? TaxableSubtotal.Multiply(TaxRate.Value / 100m).Round()
        : Money.USD(0);

    /// <summary>
    /// Total invoice amount (subtotal + tax).
    /// </summary>
    public Money Total => Subtotal.Add(TaxAmount);

    /// <summary>
    /// Amount due (total - amount paid).
    /// </summary>
    public Money AmountDue => Total.Subtract(AmountPaid);

    /// <summary>
    /// The invoice's primary income category — the revenue bucket each
    /// invoice-sourced transaction should reflect. Null when no line has a category.
    /// </summary>
    public CategoryId? PrimaryIncomeCategoryId
    {
        // Picks the category with the largest summed line amount; ties go to the category whose
        // earliest line number is lowest. Example: lines 1 (A, 40), 2 (B, 60), 3 (A, 20) give A =
        // 60 and B = 60, and A wins because its first line is 1.
        get
        {
            // Lines without a category are left out before grouping, so an invoice whose lines are
            // all uncategorized yields null here and never reaches First().
            var categorized = _lineItems.Where(li => li.CategoryId != null).ToList();
            if (categorized.Count == 0) return null;

            // Grouping sums the raw decimal Amount, not Money, so the ranking ignores currency and
            // only compares magnitudes.
            return categorized
                .GroupBy(li => li.CategoryId)
                .Select(g => new
                {
                    CategoryId = g.Key,
                    Total = g.Sum(li => li.Amount.Amount),
                    MinLineNumber = g.Min(li => li.LineNumber)
                })
                .OrderByDescending(x => x.Total)
                .ThenBy(x => x.MinLineNumber)
                .First().CategoryId;
        }
    }

    /// <summary>
    /// Number of line items.
    /// </summary>
    public int LineItemCount => _lineItems.Count;

    /// <summary>
    /// Whether the invoice is overdue.
    /// </summary>
    public bool IsOverdue => Status.IsOpen() && Status != InvoiceStatus.Draft && DueDate.Date < DateTime.UtcNow.Date;

    /// <summary>
    /// Days until due (negative if overdue).
    /// </summary>
    public int DaysUntilDue => (DueDate.Date - DateTime.UtcNow.Date).Days;

    /// <summary>
    /// Whether editing is allowed. Edits are blocked once the invoice leaves
    /// Draft, which includes the finalized-but-not-sent state.
    /// </summary>
    public bool CanEdit => Status.CanEdit();

    /// <summary>
    /// Whether the invoice can be finalized. Requires line items and a non-zero total.
    /// </summary>
    public bool CanSend => Status.CanSend() && _lineItems.Count > 0 && Total.Amount > 0;

    /// <summary>
    /// Finalized = Status Sent but SentDate not yet marked. This is the finalized-but-not-sent state.
    /// </summary>
    public bool IsFinalizedNotSent => Status == InvoiceStatus.Sent && !SentDate.HasValue;

    /// <summary>
    /// Whether the invoice can be marked as sent: not yet marked, and either currently a Draft
    /// that can be finalized (finalizes and marks sent) or still an open invoice that was never marked (marks sent).
    /// </summary>
    public bool CanMarkSent => !SentDate.HasValue && (CanSend || (Status != InvoiceStatus.Draft && Status.IsOpen()));

    /// <summary>
    /// Whether the sent date can be set or skipped — only while the invoice is finalized.
    /// </summary>
    public bool CanEditSentDate => Status != InvoiceStatus.Draft && Status != InvoiceStatus.Cancelled;

    /// <summary>
    /// Display label for Status. Finalized-but-not-sent shows as Final, otherwise the regular status name.
    /// </summary>
    public string StatusDisplayName => IsFinalizedNotSent ? "Final" : Status.GetDisplayName();

    /// <summary>
    /// Leaves CustomerId and InvoiceNumber unset for the materializer to fill in. Domain code must
    /// go through Create so that the guards run.
    /// </summary>
    private Invoice() { } // EF Core constructor

    private Invoice(
        InvoiceId id,
        CustomerId customerId,
        string invoiceNumber,
        DateTime issueDate,
        DateTime dueDate)
        : base(id)
    {
        Guard.NotNull(customerId, nameof(customerId));
        Guard.NotNullOrWhiteSpace(invoiceNumber, nameof(invoiceNumber));
        Guard.MaxLength(invoiceNumber, 50, nameof(invoiceNumber));
        // Compares the raw values before they are truncated to dates, so a due date earlier on the
        // same day as the issue time is rejected.
        Guard.Require(dueDate >= issueDate, "Due date must be on or after issue date.");

        CustomerId = customerId;
        InvoiceNumber = invoiceNumber.Trim();
        IssueDate = issueDate.Date;
        DueDate = dueDate.Date;

        AddDomainEvent(new InvoiceCreatedEvent(Id, InvoiceNumber, CustomerId, IssueDate));
    }

    /// <summary>
    /// Factory method to create a new invoice.
    /// </summary>
    public static Invoice Create(
        CustomerId customerId,
        string invoiceNumber,
        DateTime issueDate,
        DateTime dueDate)
    {
        return new Invoice(InvoiceId.New(), customerId, invoiceNumber, issueDate, dueDate);
    }

    /// <summary>
    /// Factory method to create a new invoice with due date calculated
    /// from the customer's payment terms.
    /// </summary>
    public static Invoice CreateWithTerms(
        Customer customer,
        string invoiceNumber,
        DateTime issueDate)
    {
        Guard.NotNull(customer, nameof(customer));
        // The due date follows from the customer's effective terms. The base constructor then
        // drops the time part from both dates.
        var dueDate = issueDate.AddDays(customer.EffectivePaymentTermsDays);
        return new Invoice(InvoiceId.New(), customer.Id, invoiceNumber, issueDate, dueDate);
    }

    // ==================== Line Item Management ====================

    /// <summary>
    /// Adds a line item from a custom description.
    /// </summary>
    public InvoiceLineItem AddLineItem(
        string description,
        decimal quantity,
        Money rate,
        string? unitLabel = null,
        string? details = null,
        CategoryId? categoryId = null,
        bool isTaxable = true)
    {
        EnsureCanEdit();

        // A new line is numbered after the current last one. This stays gap-free because
        // RemoveLineItem and MoveLineItem renumber after every change.
        var lineNumber = _lineItems.Count + 1;
        var lineItem = InvoiceLineItem.CreateCustom(
            Id, lineNumber, description, quantity, rate, unitLabel, details, categoryId, isTaxable);

        _lineItems.Add(lineItem);
        IncrementVersion();

        AddDomainEvent(new InvoiceLineItemAddedEvent(Id, lineItem.Id, description, lineItem.Amount.Amount));

        return lineItem;
    }

    /// <summary>
    /// Appends an installment line from a closing-bill schedule run, carrying the
    /// run/installment stamp so invoice remaining math treats it as a separate
    /// charge. Quantity is fixed at 1 (one installment of the schedule). Guards
    /// against a duplicate line for the same run, the invoice side of the
    /// double-bill invariant the schedule side already enforces.
    /// </summary>
    public InvoiceLineItem AddInstallmentLineItem(
        string description,
        Money amount,
        string? details,
        CategoryId? categoryId,
        bool isTaxable,
        Guid runId,
        int installmentNumber)
    {
        // Keyed on the run id only. Two installments from the same run can never both land on one
        // invoice.
        Guard.Require(!HasInstallmentRun(runId), "This invoice already has a line for that installment run.");
        // Goes through AddLineItem, so the editability check and the added event apply. The
        // duplicate check runs earlier and can fail even on a non-editable invoice.
        var li = AddLineItem(description, 1m, amount, details: details, categoryId: categoryId, isTaxable: isTaxable);
        li.LinkInstallment(runId, installmentNumber);
        return li;
    }

    /// <summary>
    /// Whether this invoice already carries a line created from the given installment run.
    /// </summary>
    public bool HasInstallmentRun(Guid runId) =>
        _lineItems.Exists(li => li.InstallmentRunId == runId);

    /// <summary>
    /// Adds a line item from an existing service.
    /// </summary>
    public InvoiceLineItem AddLineItemFromService(
        Service service,
        decimal quantity,
        Money? customRate = null,
        string? customDescription = null,
        string? details = null)
    {
        EnsureCanEdit();
        Guard.NotNull(service, nameof(service));

        var lineNumber = _lineItems.Count + 1;
        var lineItem = InvoiceLineItem.CreateFromService(
            Id, lineNumber, service, quantity, customRate, customDescription, details);

        _lineItems.Add(lineItem);
        IncrementVersion();

        AddDomainEvent(new InvoiceLineItemAddedEvent(Id, lineItem.Id, lineItem.Description, lineItem.Amount.Amount));

        return lineItem;
    }

    /// <summary>
    /// Removes a line item.
    /// </summary>
    public void RemoveLineItem(InvoiceLineItemId lineItemId)
    {
        EnsureCanEdit();
        var lineItem = _lineItems.Find(li => li.Id == lineItemId);
        if (lineItem == null) return;

        _lineItems.Remove(lineItem);
        RenumberLineItems();
        IncrementVersion();

        AddDomainEvent(new InvoiceLineItemRemovedEvent(Id, lineItemId));
    }

    /// <summary>
    /// Moves a line item to a new position (1-based).
    /// </summary>
    public void MoveLineItem(InvoiceLineItemId lineItemId, int newPosition)
    {
        EnsureCanEdit();
        // The range is checked before the item is looked up, so an unknown id with a valid
        // position is a silent no-op, while an unknown id with a bad position fails.
        Guard.Require(newPosition > 0 && newPosition <= _lineItems.Count,
            "New position must be between 1 and the number of line items.");

        var lineItem = _lineItems.Find(li => li.Id == lineItemId);
        if (lineItem == null) return;

        _lineItems.Remove(lineItem);
        // After the removal the list is one shorter, so inserting at newPosition - 1 puts the item
        // at the requested 1-based slot even when it is moved to the end.
        _lineItems.Insert(newPosition - 1, lineItem);
        RenumberLineItems();
        IncrementVersion();
    }

    /// <summary>
    /// Updates a line item.
    /// </summary>
    public void UpdateLineItem(
        InvoiceLineItemId lineItemId,
        string? description = null,
        decimal? quantity = null,
        Money? rate = null,
        string? unitLabel = null,
        string? details = null)
    {
        EnsureCanEdit();

        var lineItem = _lineItems.Find(li => li.Id == lineItemId);
        if (lineItem == null) return;

        // Null means "leave unchanged", so this method cannot clear unitLabel or details. Passing
        // an empty string is the only way to overwrite them.
        if (description != null) lineItem.UpdateDescription(description);
        if (quantity.HasValue) lineItem.UpdateQuantity(quantity.Value);
        if (rate != null) lineItem.UpdateRate(rate);
        if (unitLabel != null) lineItem.UpdateUnitLabel(unitLabel);
        if (details != null) lineItem.UpdateDetails(details);

        // Always bumps the version, even when every argument is null or the lookup found nothing
        // to change, apart from the early return when the item is missing.
        IncrementVersion();
    }

    private void RenumberLineItems()
    {
        for (var i = 0; i < _lineItems.Count; i++)
        {
            _lineItems[i].SetLineNumber(i + 1);
        }
    }

    // ==================== Header Edit Methods ====================

    /// <summary>
    /// Updates the invoice number (required). Allowed on any editable status.
    /// No-op if the value matches existing.
    /// </summary>
    public void UpdateInvoiceNumber(string invoiceNumber)
    {
        EnsureCanEdit();
        Guard.NotNullOrWhiteSpace(invoiceNumber, nameof(invoiceNumber));
        Guard.MaxLength(invoiceNumber, 50, nameof(invoiceNumber));

        var trimmed = invoiceNumber.Trim();
        if (InvoiceNumber == trimmed) return;

        InvoiceNumber = trimmed;
        IncrementVersion();
        AddDomainEvent(new InvoiceUpdatedEvent(Id, nameof(InvoiceNumber)));
    }

    /// <summary>
    /// Updates the issue date (required). Must be on or before DueDate.
    /// Allowed on any editable status.
    /// No-op if the value matches existing.
    /// </summary>
    public void UpdateIssueDate(DateTime issueDate)
    {
        EnsureCanEdit();
        // Compared against the stored DueDate, which has no time part. An issue date later on the
        // due day is rejected even though its date part would be equal.
        Guard.Require(issueDate <= DueDate, "Issue date must be on or before due date.");

        var date = issueDate.Date;
        if (IssueDate == date) return;

        IssueDate = date;
        IncrementVersion();
        AddDomainEvent(new InvoiceUpdatedEvent(Id, nameof(IssueDate)));
    }

    /// <summary>
    /// Updates the due date (required). Must be on or after IssueDate.
    /// Allowed on any editable status.
    /// No-op if the value matches existing.
    /// </summary>
    public void UpdateDueDate(DateTime dueDate)
    {
        EnsureCanEdit();
        Guard.Require(dueDate >= IssueDate, "Due date must be on or after issue date.");

        var date = dueDate.Date;
        if (DueDate == date) return;

        DueDate = date;
        IncrementVersion();
        AddDomainEvent(new InvoiceUpdatedEvent(Id, nameof(DueDate)));
    }

    /// <summary>
    /// Updates the customer this invoice is billed to.
    /// Allowed on any editable status.
    /// No-op if the customer matches existing.
    /// </summary>
    public void UpdateCustomer(CustomerId customerId)
    {
        EnsureCanEdit();
        Guard.NotNull(customerId, nameof(customerId));

        if (CustomerId == customerId) return;

        CustomerId = customerId;
        IncrementVersion();
        AddDomainEvent(new InvoiceUpdatedEvent(Id, nameof(CustomerId)));
    }

    /// <summary>
    /// Updates notes visible to the customer. Whitespace-trimmed; null or empty becomes null.
    /// Max 2000 chars on the trimmed value. Allowed on any editable status.
    /// No-op if the value matches existing.
    /// </summary>
    public void UpdateNotes(string? notes)
    {
        EnsureCanEdit();

        var trimmed = notes?.Trim();
        // Blank input is stored as null, so clearing the field and passing whitespace give the
        // same result and trigger the same no-op check.
        if (string.IsNullOrWhiteSpace(trimmed)) trimmed = null;
        else Guard.MaxLength(trimmed, 2000, nameof(trimmed));

        if (Notes == trimmed) return;

        Notes = trimmed;
        IncrementVersion();
    }

    /// <summary>
    /// Updates terms and conditions. Whitespace-trimmed; null or empty becomes null.
    /// Max 2000 chars on the trimmed value. Allowed on any editable status.
    /// No-op if the value matches existing.
    /// </summary>
    public void UpdateTerms(string? terms)
    {
        EnsureCanEdit();

        var trimmed = terms?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed)) trimmed = null;
        else Guard.MaxLength(trimmed, 2000, nameof(trimmed));

        if (Terms == trimmed) return;

        Terms = trimmed;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the customer's reference number (PO number, etc.). Whitespace-trimmed; null or empty becomes null.
    /// Max 100 chars on the trimmed value. Allowed in any status.
    /// No-op if the value matches existing.
    /// </summary>
    public void UpdateCustomerReference(string? reference)
    {
        // No EnsureCanEdit call here, so the customer reference can be changed on finalized, paid
        // or cancelled invoices.
        var trimmed = reference?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed)) trimmed = null;
        else Guard.MaxLength(trimmed, 100, nameof(trimmed));

        if (CustomerReference == trimmed) return;

        CustomerReference = trimmed;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the tax rate as a percentage (0..100). Null means use the business default.
    /// Validates 0..100 and EnsureCanEdit. No-op if value matches existing.
    /// </summary>
    public void SetTaxRate(decimal? taxRate)
    {
        EnsureCanEdit();
        if (taxRate.HasValue)
        {
            Guard.Require(taxRate.Value >= 0 && taxRate.Value <= 100,
                "Tax rate must be between 0 and 100.");
        }

        // A rate of 0 stays distinct from null, although TaxAmount treats both as no tax.
        if (TaxRate == taxRate) return;

        TaxRate = taxRate;
        IncrementVersion();
    }

    /// <summary>
    /// Sets whether tax applies to this invoice (invoice-level gate). No-op if
    /// the value matches existing.
    /// </summary>
    public void SetApplyTax(bool applyTax)
    {
        EnsureCanEdit();

        if (ApplyTax == applyTax) return;

        ApplyTax = applyTax;
        IncrementVersion();
    }

    /// <summary>
    /// Configures tax in one shot. When applyTax is false the rate is ignored.
    /// When applyTax is true, the supplied rate is applied if one is given.
    /// </summary>
    public void ConfigureTax(bool applyTax, decimal? taxRate = null)
    {
        EnsureCanEdit();
        SetApplyTax(applyTax);
        // With applyTax false the stored rate is kept, not cleared, so turning tax back on later
        // picks up the old rate again.
        if (applyTax && taxRate.HasValue)
        {
            SetTaxRate(taxRate.Value);
        }
    }

    // ==================== Lifecycle Methods ====================

    /// <summary>
    /// Finalizes the invoice: makes it read-only and ready for payment recording,
    /// without marking it as sent. Kept distinct from sending so a real invoice
    /// can be finalized while not actually pushed to the customer.
    /// Requires at least one line item.
    /// </summary>
    public void Finalize()
    {
        // Finalized invoices keep the Sent status. They are told apart from sent ones only by a
        // null SentDate, see IsFinalizedNotSent.
        Guard.Require(Status.CanSend(), "Only draft invoices can be finalized.");
        Guard.Require(_lineItems.Count > 0, "Cannot finalize an invoice without line items.");
        // Total includes tax, so an invoice whose lines sum to zero but carry tax could still pass
        // this check.
        Guard.Require(Total.Amount > 0, "Cannot finalize an invoice with zero total.");

        var oldStatus = Status;
        Status = InvoiceStatus.Sent;
        IncrementVersion();

        AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
    }

    /// <summary>
    /// Marks the invoice as sent to the customer. A manual send marker, independent of
    /// Status / IssueDate. Finalizes first if still in Draft.
    /// </summary>
    public void MarkAsSent(string? customerEmail = null, DateTime? sentDate = null)
    {
        // Sending happens only once. A second send has to go through SetSentDate, or through
        // RevertToDraft and a fresh send.
        Guard.Require(SentDate == null, "Invoice has already been sent.");

        // From Draft, Finalize applies its own checks and bumps the version. For any other status
        // only the version is bumped here, so the version goes up exactly once either way.
        if (Status == InvoiceStatus.Draft)
            Finalize();
        else
        {
            Guard.Require(Status != InvoiceStatus.Cancelled, "A cancelled invoice cannot be sent.");
            IncrementVersion();
        }

        // When no date is given, the current UTC time is used with its time part kept, unlike
        // IssueDate and DueDate, which are stored as dates only.
        SentDate = sentDate ?? DateTime.UtcNow;

        AddDomainEvent(new InvoiceSentEvent(Id, InvoiceNumber, CustomerId, customerEmail));
    }

    /// <summary>
    /// Sets or corrects the sent date on a finalized invoice.
    /// Intended for a legacy invoice that was finalized under the old auto-mark-sent behavior
    /// so the user can enter the true historical date, or for correcting an otherwise incorrect
    /// sent date. No-op when the date matches the existing one.
    /// </summary>
    public void SetSentDate(DateTime sentDate)
    {
        Guard.Require(CanEditSentDate, "The sent date can only be set on a finalized invoice.");
        // One day of slack lets a caller in a timezone ahead of UTC enter its local today.
        Guard.Require(sentDate <= DateTime.UtcNow.AddDays(1), "The sent date cannot be in the future.");

        // Compares the full DateTime including the time, so the same day at a different time still
        // counts as a change.
        if (SentDate.HasValue && SentDate.Value == sentDate) return;

        SentDate = sentDate;
        IncrementVersion();
    }

    /// <summary>
    /// Marks the invoice as viewed by the customer.
    /// </summary>
    public void MarkAsViewed()
    {
        // Only Sent moves to Viewed. Viewing an invoice in any other state is silently ignored, so
        // a later status is never pushed back.
        if (Status != InvoiceStatus.Sent)
            return;

        var oldStatus = Status;
        Status = InvoiceStatus.Viewed;
        IncrementVersion();

        AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
    }

    /// <summary>
    /// Records a payment against this invoice. Invoice BC recomputes status from
    /// AmountPaid. Cash BC handles the corresponding bank transaction, the two are
    /// fully independent.
    /// </summary>
    public void RecordPayment(Money amount, DateTime? paymentDate = null)
    {
        Guard.Require(Status.CanAcceptPayment(), "Invoice cannot accept payments in its current status.");
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(amount.Amount > 0, "Payment amount must be positive.");
        // Payments are capped at AmountDue, so AmountPaid never goes above Total through this
        // path, and an exact payment brings AmountDue to zero.
        Guard.Require(amount.Amount <= AmountDue.Amount, "Payment amount cannot exceed amount due.");

        var oldStatus = Status;
        // AmountPaid has to be updated before AmountDue is read below, since AmountDue is derived
        // from it.
        AmountPaid = AmountPaid.Add(amount);

        var effectiveDate = paymentDate ?? DateTime.UtcNow;

        // Only an exact zero balance counts as Paid. Any remainder, however small, leaves the
        // invoice PartiallyPaid.
        if (AmountDue.IsZero)
        {
            Status = InvoiceStatus.Paid;
            PaidDate = effectiveDate;
            AddDomainEvent(new InvoicePaidEvent(Id, InvoiceNumber, Total.Amount, effectiveDate));
        }
        else
        {
            Status = InvoiceStatus.PartiallyPaid;
        }

        IncrementVersion();

        // A second partial payment leaves the status at PartiallyPaid, so no status-changed event
        // is raised for it.
        if (oldStatus != Status)
        {
            AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
        }
    }

    /// <summary>
    /// Records a payment against this invoice with full details including reference
    /// number and notes. Invoice BC recomputes status, returns the typed
    /// InvoicePayment child that was appended so the caller can grab its Id.
    /// </summary>
    public InvoicePayment RecordPaymentWithDetails(
        Money amount,
        DateTime paymentDate,
        PaymentMethod method,
        string? referenceNumber = null,
        TransactionId? linkedTransactionId = null,
        SplitId? linkedSplitId = null,
        string? notes = null)
    {
        Guard.Require(Status.CanAcceptPayment(), "Invoice cannot accept payments in its current status.");
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(amount.Amount > 0, "Payment amount must be positive.");
        Guard.Require(amount.Amount <= AmountDue.Amount, "Payment amount cannot exceed amount due.");

        var oldStatus = Status;
        AmountPaid = AmountPaid.Add(amount);

        var payment = InvoicePayment.Create(
            Id, paymentDate, amount, method, referenceNumber,
            linkedTransactionId, linkedSplitId, notes);
        _payments.Add(payment);

        var fullyPaid = AmountDue.IsZero;
        if (fullyPaid)
        {
            Status = InvoiceStatus.Paid;
            PaidDate = paymentDate;
            AddDomainEvent(new InvoicePaidEvent(Id, InvoiceNumber, Total.Amount, paymentDate));
        }
        else
        {
            Status = InvoiceStatus.PartiallyPaid;
        }

        IncrementVersion();

        // Carries the remaining AmountDue after this payment, so a consumer can see the balance
        // without reloading the invoice.
        AddDomainEvent(new InvoicePaymentReceivedEvent(Id, payment.Id, amount.Amount, AmountDue.Amount, fullyPaid));

        if (oldStatus != Status)
        {
            AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
        }

        return payment;
    }

    /// <summary>
    /// Updates an existing payment record. Must stay within the invoice's total via the
    /// subtract-and-add operation. RecalculateStatus is invoked.
    /// </summary>
    public void UpdatePayment(
        InvoicePaymentId paymentId,
        Money newAmount,
        DateTime paymentDate,
        PaymentMethod method,
        string? referenceNumber,
        TransactionId? linkedTransactionId,
        string? notes)
    {
        // UpdatePayment and RemovePayment do not check Status, so they also run on Paid or
        // Cancelled invoices, and RecalculateStatus can then move such an invoice back to Sent,
        // Overdue or PartiallyPaid.
        var payment = _payments.FirstOrDefault(p => p.Id == paymentId);
        Guard.Require(payment != null, $"Payment {paymentId} not found on this invoice.");

        var oldAmount = payment!.Amount;
        // Works as a delta against the stored amount, so AmountPaid stays equal to the sum of its
        // parts without re-adding every payment.
        var delta = newAmount.Subtract(oldAmount);
        var newTotalPaid = AmountPaid.Add(delta);
        // Checks the new running total rather than the new payment amount by itself. Example: paid
        // 100 from two payments of 60 and 40 on a 150 total; changing the 40 to 90 gives a delta
        // of +50, a new total of 150, and the update is allowed.
        Guard.Require(newTotalPaid.Amount >= 0, "Payment update would result in negative total paid.");
        Guard.Require(newTotalPaid.Amount <= Total.Amount, "Payment update would exceed invoice total.");

        payment.Update(newAmount, paymentDate, method, referenceNumber, notes);
        // A null linkedTransactionId removes any existing link, so a caller that only wants to
        // change the amount has to pass the current link back in.
        if (linkedTransactionId != null)
        {
            payment.LinkToTransaction(linkedTransactionId);
        }
        else
        {
            payment.UnlinkTransaction();
        }

        AmountPaid = newTotalPaid;
        RecalculateStatus();
        IncrementVersion();
    }

    /// <summary>
    /// Removes a payment record and recomputes AmountPaid and status.
    /// </summary>
    public void RemovePayment(InvoicePaymentId paymentId)
    {
        var payment = _payments.FirstOrDefault(p => p.Id == paymentId);
        Guard.Require(payment != null, $"Payment {paymentId} not found on this invoice.");

        var paymentAmount = payment!.Amount;
        _payments.Remove(payment);
        // Subtracts the removed payment's amount so that AmountPaid goes on matching the sum of
        // the remaining payments. The status is recomputed afterwards, because the balance may
        // have reopened.
        AmountPaid = AmountPaid.Subtract(paymentAmount);
        RecalculateStatus();
        IncrementVersion();
    }

    /// <summary>
    /// Rebuilds Status and PaidDate from AmountPaid against Total alone. It raises a status-changed
    /// event only when the status actually differs.
    /// </summary>
    private void RecalculateStatus()
    {
        var oldStatus = Status;

        // The comparison is >=, so a payment edit that lifts AmountPaid to exactly Total counts as
        // fully paid. UpdatePayment already refuses a total above Total.
        if (AmountPaid.Amount >= Total.Amount)
        {
            Status = InvoiceStatus.Paid;
            // PaidDate is set to the current time rather than to any payment's date, and it is
            // reset each time a recalculation lands on Paid, even if the invoice was already Paid.
            PaidDate = DateTime.UtcNow;
        }
        else if (AmountPaid.Amount > 0)
        {
            Status = InvoiceStatus.PartiallyPaid;
            PaidDate = null;
        }
        else
        {
            Status = IsOverdue ? InvoiceStatus.Overdue : InvoiceStatus.Sent;
            // With nothing paid, the status falls back to Overdue or Sent depending on the due
            // date, so a Viewed invoice becomes Sent after its last payment is removed.
            PaidDate = null;
        }

        if (oldStatus != Status)
        {
            AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
        }
    }

    /// <summary>
    /// Marks the invoice as overdue if past due date.
    /// </summary>
    public void MarkAsOverdue()
    {
        if (Status == InvoiceStatus.Draft || Status == InvoiceStatus.Paid ||
            Status == InvoiceStatus.Cancelled)
            return;

        // IsOverdue already rules out closed statuses and Draft, and also requires DueDate to be
        // strictly before today's UTC date. An invoice is therefore not overdue on its due date
        // itself.
        if (!IsOverdue)
            return;

        var oldStatus = Status;
        Status = InvoiceStatus.Overdue;
        IncrementVersion();

        AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
        // AmountDue here is the balance still open at the moment the invoice is marked overdue,
        // which reflects any partial payments made so far.
        AddDomainEvent(new InvoiceOverdueEvent(Id, InvoiceNumber, CustomerId, DueDate, AmountDue.Amount));
    }

    /// <summary>
    /// Cancels the invoice.
    /// </summary>
    public void Cancel(string? reason = null)
    {
        Guard.Require(Status.CanCancel(), "Invoice cannot be cancelled in its current status.");

        var oldStatus = Status;
        Status = InvoiceStatus.Cancelled;
        IncrementVersion();

        AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
        AddDomainEvent(new InvoiceCancelledEvent(Id, InvoiceNumber, reason));
    }

    /// <summary>
    /// Voids the invoice. Same status transition as Cancel, but distinguishes
    /// voids from user cancellations in the event stream / UI so reporting can
    /// tell the two apart.
    /// </summary>
    public void Void(string? reason = null)
    {
        Guard.Require(Status.CanCancel(), "Invoice cannot be voided in its current status.");

        var oldStatus = Status;
        Status = InvoiceStatus.Cancelled;
        // The reason is stored trimmed, but the event receives it untrimmed.
        VoidReason = reason?.Trim();
        VoidedDate = DateTime.UtcNow;
        IncrementVersion();

        AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
        AddDomainEvent(new InvoiceVoidedEvent(Id, InvoiceNumber, reason));
    }
    /// <summary>
    /// Checks if new payments can be recorded.
    /// </summary>
    public bool CanAcceptPayment => Status.CanAcceptPayment();

    /// <summary>
    /// Checks if the invoice can be voided.
    /// </summary>
    public bool CanVoid => Status.CanCancel();

    /// <summary>
    /// Reverts a Sent invoice back to Draft so the user can edit line items,
    /// customer, dates, etc. and re-send. Refuses on any other status.
    /// Clears SentDate, prior send metadata is intentionally discarded
    /// because the invoice is no longer in the Sent state. Re-opening
    /// has no obvious audit value vs the cost of leaking phantom
    /// "Sent on" dates on a Draft row.
    /// </summary>
    public void RevertToDraft()
    {
        // Only Sent qualifies. A Viewed, partially paid or overdue invoice cannot be reverted, so
        // payments are never left on a Draft through this method.
        Guard.Require(
            Status == InvoiceStatus.Sent,
            "Only Sent invoices can be reverted to Draft.");
        var oldStatus = Status;
        Status = InvoiceStatus.Draft;
        // SentDate is cleared so that a later MarkAsSent passes its not-already-sent check.
        SentDate = null;
        IncrementVersion();
        AddDomainEvent(new InvoiceStatusChangedEvent(Id, oldStatus, Status));
    }

    private void EnsureCanEdit()
    {
        Guard.Require(CanEdit, "Invoice cannot be edited after it has been sent.");
    }
}
