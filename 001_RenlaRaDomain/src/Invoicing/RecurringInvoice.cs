using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Exceptions;
using RenlaRa.Domain.Invoicing.Events;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Invoicing;

/// <summary>
/// Aggregate root for recurring invoice scheduling.
/// Manages the schedule and template for generating invoices on a recurring basis.
/// </summary>
public class RecurringInvoice : AggregateRoot<RecurringInvoiceId>
{
    // Core
    public CustomerId CustomerId { get; private set; } = null!;
    public string Name { get; private set; } = null!;

    // Template items
    private readonly List<RecurringInvoiceLineItem> _templateLineItems = new();
    public IReadOnlyList<RecurringInvoiceLineItem> TemplateLineItems => _templateLineItems.AsReadOnly();

    // Tracking generated invoices
    private readonly List<InvoiceId> _generatedInvoiceIds = new();
    public IReadOnlyList<InvoiceId> GeneratedInvoiceIds => _generatedInvoiceIds.AsReadOnly();

    // Schedule configuration
    public ScheduleFrequency Frequency { get; private set; }
    public int Interval { get; private set; } = 1;
    public DateOnly StartDate { get; private set; }
    public DateOnly? EndDate { get; private set; }
    public int? EndAfterOccurrences { get; private set; }

    // Frequency-specific configuration
    public int? DayOfMonth { get; private set; } // For Monthly/Quarterly (1-31, or -1 for last day)
    public DayOfWeek? DayOfWeek { get; private set; } // For Weekly/BiWeekly
    public int? WeekOrdinal { get; private set; } // For "2nd Tuesday" style scheduling (1-5, or -1 for last)

    // Generation settings
    public int PaymentTermsDays { get; private set; } = 30;
    public decimal? TaxRate { get; private set; }
    public bool ApplyTax { get; private set; }
    public string? Notes { get; private set; }
    public string? Terms { get; private set; }

    /// <summary>
    /// How a generated invoice is dispatched. <see cref="InvoiceSendMode.DaysAfterGeneration"/> dispatches
    /// it <see cref="SendOffsetDays"/> days after generation.
    /// </summary>
    public InvoiceSendMode SendMode { get; private set; } = InvoiceSendMode.Manual;

    /// <summary>
    /// Days after generation the invoice is dispatched (<see cref="SendMode"/> =
    /// <see cref="InvoiceSendMode.DaysAfterGeneration"/>). 0 for every other mode.
    /// </summary>
    public int SendOffsetDays { get; private set; }

    /// <summary>
    /// Optional recipients Cc'd a copy of each generated invoice. Comma-separated; null when unset.
    /// </summary>
    public string? CcEmail { get; private set; }

    /// <summary>
    /// Optional recipients Bcc'd a copy of each generated invoice. Comma-separated; null when unset.
    /// </summary>
    public string? BccEmail { get; private set; }

    /// <summary>
    /// True when generated invoices are sent without manual review — derived from
    /// <see cref="SendMode"/> so existing readers keep working without change.
    /// </summary>
    public bool AutoSend => SendMode != InvoiceSendMode.Manual;

    /// <summary>
    /// How many days before <see cref="NextGenerationDate"/> an occurrence may already be generated.
    /// 0 (the default) generates on the scheduled date itself.
    /// </summary>
    public int DaysBeforeDue { get; private set; }

    // Status
    public RecurringInvoiceStatus Status { get; private set; }

    // Generation tracking
    public DateOnly NextGenerationDate { get; private set; }
    public DateOnly? LastGeneratedDate { get; private set; }
    public int GeneratedCount { get; private set; }

    // Pause tracking
    public DateTime? PausedDate { get; private set; }

    // Calculated properties
    public Money Subtotal
    {
        get
        {
            if (_templateLineItems.Count == 0)
                return Money.USD(0);

            // Sums with the line items' own Money. The USD zero applies only to an empty template.
            return _templateLineItems.Select(li => li.Amount).Sum();
        }
    }

    /// <summary>
    /// The taxable portion of the subtotal — line items flagged non-taxable are excluded.
    /// </summary>
    public Money TaxableSubtotal
    {
        get
        {
            if (_templateLineItems.Count == 0)
                return Money.USD(0);

            return _templateLineItems
                .Where(li => li.IsTaxable)
                .Select(li => li.Amount)
                .DefaultIfEmpty(Money.USD(0))
                .Aggregate((a, b) => a.Add(b));
        }
    }

    public Money TaxAmount
    {
        get
        {
            // Applies only when the flag is set and the rate is above zero; a null or zero rate
            // adds no tax.
            if (!ApplyTax || !TaxRate.HasValue || TaxRate.Value == 0)
                return Money.USD(0);

            // TaxRate is a percentage. Example: 200.00 taxable at 8.25 gives 200.00 * 0.0825 =
            // 16.50, then rounded.
            return TaxableSubtotal.Multiply(TaxRate.Value / 100).Round();
        }
    }

    public Money Total => Subtotal.Add(TaxAmount);
    public int LineItemCount => _templateLineItems.Count;

    // Computed status properties
    public bool IsActive => Status == RecurringInvoiceStatus.Active;
    public bool IsPaused => Status == RecurringInvoiceStatus.Paused;
    public bool HasEnded => Status.IsTerminal();
    public bool CanEdit => Status.CanEdit();

    // Computed properties for end conditions
    public int? RemainingOccurrences
    {
        get
        {
            if (!EndAfterOccurrences.HasValue)
                return null;
            // Never negative, even when the cap is lowered below the number already generated.
            return Math.Max(0, EndAfterOccurrences.Value - GeneratedCount);
        }
    }

    public bool HasEndCondition => EndDate.HasValue || EndAfterOccurrences.HasValue;

    private RecurringInvoice() { } // EF Core

    private RecurringInvoice(
        RecurringInvoiceId id,
        CustomerId customerId,
        string name,
        ScheduleFrequency frequency,
        DateOnly startDate)
        : base(id)
    {
        Guard.NotNull(customerId, nameof(customerId));
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 200, nameof(name));

        CustomerId = customerId;
        Name = name.Trim();
        Frequency = frequency;
        StartDate = startDate;
        NextGenerationDate = startDate;

        AddDomainEvent(new RecurringInvoiceCreatedEvent(Id, CustomerId, Frequency, StartDate));
    }

    public static RecurringInvoice Create(
        CustomerId customerId,
        string name,
        ScheduleFrequency frequency,
        DateOnly startDate,
        int paymentTermsDays = 30,
        bool autoSend = false,
        int daysBeforeDue = 0)
    {
        Guard.Require(paymentTermsDays > 0, "Payment terms must be positive.");
        Guard.Require(daysBeforeDue >= 0, "Days before due cannot be negative.");

        var recurring = new RecurringInvoice(RecurringInvoiceId.New(), customerId, name, frequency, startDate)
        {
            PaymentTermsDays = paymentTermsDays,
            SendMode = autoSend ? InvoiceSendMode.OnGeneration : InvoiceSendMode.Manual,
            DaysBeforeDue = daysBeforeDue,
            Interval = frequency == ScheduleFrequency.BiWeekly ? 2 : 1
        };

        return recurring;
    }

    public RecurringInvoiceLineItem AddLineItem(
        string description,
        decimal quantity,
        Money rate,
        string? unitLabel = null,
        string? details = null,
        CategoryId? categoryId = null,
        bool isTaxable = true)
    {
        EnsureCanEdit();

        // Line numbers are 1-based and contiguous; RenumberLineItems keeps them that way after
        // removes and moves.
        var lineNumber = _templateLineItems.Count + 1;
        var lineItem = RecurringInvoiceLineItem.CreateCustom(
            Id, lineNumber, description, quantity, rate, unitLabel, details, categoryId, isTaxable);

        _templateLineItems.Add(lineItem);
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceLineItemAddedEvent(Id, lineItem.Id, description, lineItem.Amount.Amount));

        return lineItem;
    }

    /// <summary>
    /// Adds a line item from a service in the catalog, optionally overriding its rate
    /// (<paramref name="customRate"/>) and description.
    /// </summary>
    public RecurringInvoiceLineItem AddLineItemFromService(
        Service service,
        decimal quantity,
        Money? customRate = null,
        string? customDescription = null,
        string? details = null)
    {
        EnsureCanEdit();
        Guard.NotNull(service, nameof(service));

        var lineNumber = _templateLineItems.Count + 1;
        var lineItem = RecurringInvoiceLineItem.CreateFromService(
            Id, lineNumber, service, quantity, customRate, customDescription, details);

        _templateLineItems.Add(lineItem);
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceLineItemAddedEvent(Id, lineItem.Id, lineItem.Description, lineItem.Amount.Amount));

        return lineItem;
    }

    public void RemoveLineItem(RecurringInvoiceLineItemId lineItemId)
    {
        EnsureCanEdit();

        var lineItem = _templateLineItems.Find(li => li.Id == lineItemId);
        if (lineItem is null) return;

        _templateLineItems.Remove(lineItem);
        RenumberLineItems();
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceLineItemRemovedEvent(Id, lineItemId));
    }

    public void MoveLineItem(RecurringInvoiceLineItemId lineItemId, int newPosition)
    {
        EnsureCanEdit();

        // The position is checked before the item is looked up, so a bad position throws even when
        // the id is unknown.
        Guard.Require(newPosition > 0 && newPosition <= _templateLineItems.Count,
            "New position must be between 1 and the number of line items.");

        var lineItem = _templateLineItems.Find(li => li.Id == lineItemId);
        if (lineItem is null) return;

        _templateLineItems.Remove(lineItem);
        // newPosition is 1-based; after removal the list is one shorter, but inserting at Count is
        // still allowed, so the last position works.
        _templateLineItems.Insert(newPosition - 1, lineItem);
        RenumberLineItems();
        IncrementVersion();
    }

    /// <summary>
    /// Amends an existing template line in place. Only the supplied fields are changed — pass
    /// null/false to leave a field untouched, or <paramref name="clearCategory"/> to detach the
    /// ledger category. The template is inert until generation, so editing it never disturbs an
    /// already-generated invoice.
    /// </summary>
    public void UpdateLineItem(
        RecurringInvoiceLineItemId lineItemId,
        string? description = null,
        decimal? quantity = null,
        Money? rate = null,
        string? unitLabel = null,
        string? details = null,
        CategoryId? categoryId = null,
        bool clearCategory = false,
        bool? isTaxable = null)
    {
        EnsureCanEdit();

        var lineItem = _templateLineItems.Find(li => li.Id == lineItemId);
        if (lineItem is null) return;

        if (description is not null) lineItem.UpdateDescription(description);
        if (quantity.HasValue) lineItem.UpdateQuantity(quantity.Value);
        if (rate is not null) lineItem.UpdateRate(rate);
        if (unitLabel is not null) lineItem.UpdateUnitLabel(unitLabel);
        if (details is not null) lineItem.UpdateDetails(details);
        if (clearCategory) lineItem.SetCategory(null);
        else if (categoryId is not null) lineItem.SetCategory(categoryId);
        if (isTaxable.HasValue) lineItem.SetTaxable(isTaxable.Value);

        IncrementVersion();
    }

    /// <summary>
    /// Adds a template line as an installment series. The template's rate becomes the fixed
    /// per-installment amount, and each generated invoice bills the next installment.
    /// </summary>
    public RecurringInvoiceLineItem AddInstallmentLineItem(
        string description,
        Money total,
        int count,
        bool appendCounter,
        string? details = null,
        CategoryId? categoryId = null,
        bool isTaxable = true)
    {
        // The template carries one installment (quantity 1); the series total lives in the plan,
        // not the line quantity — so "Rate × Qty" can't drift from it.
        var plan = InstallmentPlan.Create(total, count, appendCounter);
        // Goes through AddLineItem, so the edit check, version bump and added event happen once
        // for the installment line too.
        var lineItem = AddLineItem(description, decimal.One, plan.RegularAmount, details: details,
            categoryId: categoryId, isTaxable: isTaxable);
        // Applied after the line is added; the line's Amount is the regular installment amount,
        // not the series total.
        lineItem.ApplyInstallment(plan);
        return lineItem;
    }

    public void ConfigureInstallment(RecurringInvoiceLineItemId lineItemId, Money total, int count, bool appendCounter, int billedCount)
    {
        EnsureCanEdit();

        var lineItem = GetLineItem(lineItemId);
        var existing = lineItem.Installment;

        InstallmentPlan plan;
        if (existing is null)
        {
            plan = InstallmentPlan.Create(total, count, appendCounter);
        }
        else if (billedCount > 0)
        {
            // Mid-series: the total and count stay locked once an installment has been billed.
            // Only the label toggle may change.
            Guard.Require(existing.Total.Amount == total.Amount && existing.Count == count,
                "The total and number of installments are locked after the first installment is billed.");
            plan = existing.WithAppendCounter(appendCounter);
        }
        else
        {
            // No installments billed yet, so total and count may change while the RunId is kept.
            plan = InstallmentPlan.Restore(existing.RunId, total, count, appendCounter);
        }

        lineItem.ApplyInstallment(plan);
        IncrementVersion();
    }

    public void RenewInstallment(RecurringInvoiceLineItemId lineItemId, string description, Money total, int count, bool appendCounter)
    {
        EnsureCanEdit();

        var lineItem = GetLineItem(lineItemId);
        Guard.Require(lineItem.IsInstallment, "Only an installment line can be renewed.");

        lineItem.UpdateDescription(description);
        // Create starts a new series, so the new plan does not keep the old RunId.
        lineItem.ApplyInstallment(InstallmentPlan.Create(total, count, appendCounter));
        IncrementVersion();
    }

    /// <summary>
    /// Marks (or clears) that the installment-count warning for this line was dismissed.
    /// </summary>
    public void SetInstallmentWarningDismissed(RecurringInvoiceLineItemId lineItemId, bool dismissed)
    {
        // Unlike the other line edits, this one has no EnsureCanEdit, so it also works on ended or
        // cancelled schedules.
        var lineItem = GetLineItem(lineItemId);
        if (lineItem.InstallmentWarningDismissed == dismissed) return;

        lineItem.SetInstallmentWarningDismissed(dismissed);
        IncrementVersion();
    }

    private RecurringInvoiceLineItem GetLineItem(RecurringInvoiceLineItemId lineItemId)
        => _templateLineItems.Find(li => li.Id == lineItemId)
           ?? throw new DomainException("Line item not found on this recurring invoice.");

    private void RenumberLineItems()
    {
        for (var i = 0; i < _templateLineItems.Count; i++)
        {
            _templateLineItems[i].SetLineNumber(i + 1);
        }
    }

    public void UpdateName(string name)
    {
        EnsureCanEdit();
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 200, nameof(name));

        var trimmedName = name.Trim();
        if (Name == trimmedName)
            return;

        Name = trimmedName;
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceUpdatedEvent(Id, "Name"));
    }

    public void SetInterval(int interval)
    {
        EnsureCanEdit();
        Guard.Require(interval > 0, "Interval must be positive.");

        if (Interval == interval)
            return;

        Interval = interval;
        RecalculateNextGenerationDate();
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceUpdatedEvent(Id, "Interval"));
    }

    public void SetDayOfMonth(int dayOfMonth)
    {
        EnsureCanEdit();
        Guard.Require(dayOfMonth is >= 1 and <= 31 or -1, "Day of month must be 1-31 or -1 for last day.");

        DayOfMonth = dayOfMonth;
        WeekOrdinal = null; // Clear week ordinal when switching to day of month
        DayOfWeek = null;
        RecalculateNextGenerationDate();
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceUpdatedEvent(Id, "DayOfMonth"));
    }

    public void SetDayOfWeek(DayOfWeek dayOfWeek)
    {
        EnsureCanEdit();

        DayOfWeek = dayOfWeek;
        DayOfMonth = null; // Clear day of month when switching to day of week
        WeekOrdinal = null;
        RecalculateNextGenerationDate();
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceUpdatedEvent(Id, "DayOfWeek"));
    }

    public void SetWeekOrdinalAndDay(int weekOrdinal, DayOfWeek dayOfWeek)
    {
        EnsureCanEdit();
        Guard.Require(weekOrdinal is >= 1 and <= 5 or -1, "Week ordinal must be 1-5 or -1 for last.");

        WeekOrdinal = weekOrdinal;
        DayOfWeek = dayOfWeek;
        DayOfMonth = null;
        RecalculateNextGenerationDate();
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceUpdatedEvent(Id, "WeekOrdinal"));
    }

    public void SetEndDate(DateOnly? endDate)
    {
        EnsureCanEdit();

        if (endDate.HasValue)
            Guard.Require(endDate.Value >= StartDate, "End date must be on or after start date.");

        EndDate = endDate;
        // End date and occurrence count are mutually exclusive; setting one clears the other.
        EndAfterOccurrences = null;

        // Check if we should complete the schedule
        if (EndDate.HasValue && NextGenerationDate > EndDate.Value)
            Complete();

        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceUpdatedEvent(Id, "EndDate"));
    }

    public void SetEndAfterOccurrences(int? occurrences)
    {
        EnsureCanEdit();

        if (occurrences.HasValue)
            Guard.Require(occurrences.Value > 0, "End after occurrences must be positive.");

        EndAfterOccurrences = occurrences;
        EndDate = null;

        // Check if we should complete the schedule
        if (EndAfterOccurrences.HasValue && GeneratedCount >= EndAfterOccurrences.Value)
            Complete();

        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceUpdatedEvent(Id, "EndAfterOccurrences"));
    }

    /// <summary>
    /// Sets how generated invoices are dispatched. <see cref="InvoiceSendMode.DaysAfterGeneration"/>
    /// requires a positive <paramref name="offsetDays"/> (1–365); the other modes
    /// store an offset of 0. <paramref name="ccEmail"/> and <paramref name="bccEmail"/> are optional
    /// comma-separated copy recipients, trimmed and capped at the column width (1000) — blank or
    /// whitespace stores null.
    /// </summary>
    public void ConfigureDelivery(InvoiceSendMode mode, int offsetDays, string? ccEmail = null, string? bccEmail = null)
    {
        if (mode == InvoiceSendMode.DaysAfterGeneration)
        {
            Guard.Require(offsetDays >= 1, "A delayed send needs an offset of at least one day; use OnGeneration for same-day delivery.");
            Guard.Require(offsetDays <= 365, "Send offset cannot exceed 365 days.");
        }
        else
        {
            Guard.Require(offsetDays == 0, "Send offset only applies when delivery is delayed.");
        }

        // Offset is 0 for every mode except DaysAfterGeneration; the guards above already rejected
        // any other value.
        var normalisedOffset = mode == InvoiceSendMode.DaysAfterGeneration ? offsetDays : 0;
        // The Cc/Bcc copies are meaningless unless a send actually goes out, so drop them (to null)
        // for Manual delivery.
        var normalisedCc = mode == InvoiceSendMode.Manual ? null : NormaliseCc(ccEmail);
        if (normalisedCc is not null) Guard.MaxLength(normalisedCc, 1000, nameof(normalisedCc));
        var normalisedBcc = mode == InvoiceSendMode.Manual ? null : NormaliseCc(bccEmail);
        if (normalisedBcc is not null) Guard.MaxLength(normalisedBcc, 1000, nameof(normalisedBcc));

        // No change means no version bump, so repeated saves of the same settings don't touch the
        // version.
        if (SendMode == mode && SendOffsetDays == normalisedOffset && CcEmail == normalisedCc && BccEmail == normalisedBcc)
            return;

        SendMode = mode;
        SendOffsetDays = normalisedOffset;
        CcEmail = normalisedCc;
        BccEmail = normalisedBcc;
        IncrementVersion();
    }

    /// <summary>
    /// Trims and collapses a comma- or semicolon-separated Cc/Bcc list: each address is trimmed, empty
    /// entries are dropped, and the remainder rejoined with ", " — so " a@x.com ,, b@y.com " stores as
    /// "a@x.com, b@y.com". Any text is accepted (no email format check).
    /// Returns null for null, whitespace, or a list with no real entries.
    /// </summary>
    private static string? NormaliseCc(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        var addresses = raw
            .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .ToArray();

        return addresses.Length == 0 ? null : string.Join(", ", addresses);
    }

    /// <summary>
    /// Switches between the ready-to-send and needs-review delivery modes. Kept as a convenience
    /// over <see cref="ConfigureDelivery"/> for callers that only toggle the automatic dispatch.
    /// </summary>
    public void SetAutoSend(bool autoSend)
    {
        if (AutoSend == autoSend)
            return;

        // Passes offset 0, so switching on always picks OnGeneration. A delayed mode already
        // counts as AutoSend, so the check above returns first and leaves it as is.
        ConfigureDelivery(autoSend ? InvoiceSendMode.OnGeneration : InvoiceSendMode.Manual, 0);
    }

    /// <summary>
    /// Computes when a freshly generated invoice should be marked sent, given its issue
    /// date. For delayed delivery that is issue date plus <see cref="SendOffsetDays"/>; for all
    /// other modes it is the issue date itself.
    /// </summary>
    public DateOnly CalculateSendDate(DateOnly issueDate)
    {
        return SendMode == InvoiceSendMode.DaysAfterGeneration
            ? issueDate.AddDays(SendOffsetDays)
            : issueDate;
    }

    /// <summary>
    /// No EnsureCanEdit, so this and the payment-terms setter still work after the schedule has
    /// ended.
    /// </summary>
    public void SetDaysBeforeDue(int daysBeforeDue)
    {
        Guard.Require(daysBeforeDue >= 0, "Days before due cannot be negative.");
        if (DaysBeforeDue == daysBeforeDue)
            return;

        DaysBeforeDue = daysBeforeDue;
        IncrementVersion();
    }

    public void SetPaymentTermsDays(int days)
    {
        Guard.Require(days > 0, "Payment terms must be positive.");
        if (PaymentTermsDays == days)
            return;

        PaymentTermsDays = days;
        IncrementVersion();
    }

    public void UpdateNotes(string? notes)
    {
        EnsureCanEdit();

        var trimmed = notes?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 2000, nameof(trimmed));

        if (Notes == trimmed)
            return;

        Notes = trimmed;
        IncrementVersion();
    }

    public void UpdateTerms(string? terms)
    {
        EnsureCanEdit();

        var trimmed = terms?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 2000, nameof(trimmed));

        if (Terms == trimmed)
            return;

        Terms = trimmed;
        IncrementVersion();
    }

    public void SetTaxRate(decimal? taxRate)
    {
        EnsureCanEdit();

        if (taxRate.HasValue)
            Guard.Require(taxRate.Value >= 0 && taxRate.Value <= 100, "Tax rate must be between 0 and 100.");

        if (TaxRate == taxRate)
            return;

        TaxRate = taxRate;
        IncrementVersion();
    }

    public void SetApplyTax(bool applyTax)
    {
        EnsureCanEdit();

        if (ApplyTax == applyTax)
            return;

        ApplyTax = applyTax;
        IncrementVersion();
    }

    public void ConfigureTax(bool applyTax, decimal? taxRate = null)
    {
        EnsureCanEdit();

        SetApplyTax(applyTax);

        // The rate only changes when tax is turned on. Turning it off keeps the stored rate, and
        // TaxAmount ignores it.
        if (applyTax && taxRate.HasValue)
            SetTaxRate(taxRate.Value);
    }

    // State transitions
    public void Pause()
    {
        Guard.Require(Status.CanPause(), "Schedule cannot be paused in its current status.");

        Status = RecurringInvoiceStatus.Paused;
        PausedDate = DateTime.UtcNow;
        IncrementVersion();

        AddDomainEvent(new RecurringInvoicePausedEvent(Id));
    }

    public void Resume()
    {
        Guard.Require(Status.CanResume(), "Schedule cannot be resumed in its current status.");

        Status = RecurringInvoiceStatus.Active;
        PausedDate = null;

        // Recalculate next generation date if it's in the past
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Only a date already in the past is moved. Occurrences missed during the pause are
        // dropped, not generated late.
        if (NextGenerationDate < today)
        {
            RecalculateNextGenerationDateFrom(today);
            if (EndDate.HasValue && NextGenerationDate > EndDate.Value)
                Complete();
        }

        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceResumedEvent(Id, NextGenerationDate));
    }

    public void SkipNext()
    {
        Guard.Require(Status == RecurringInvoiceStatus.Active,
            "Cannot skip a non-active schedule.");

        var skippedDate = NextGenerationDate;
        // Only advances the date. GeneratedCount is unchanged, so a skip doesn't use up an
        // EndAfterOccurrences slot, and skipping past EndDate completes the schedule.
        AdvanceToNextGenerationDate();

        AddDomainEvent(new RecurringInvoiceSkippedEvent(Id, skippedDate, NextGenerationDate));
    }

    public void RecordGeneration(InvoiceId generatedInvoiceId, string invoiceNumber, DateOnly generatedDate)
    {
        Guard.NotNull(generatedInvoiceId, nameof(generatedInvoiceId));
        Guard.NotNullOrWhiteSpace(invoiceNumber, nameof(invoiceNumber));

        // Does not check the status or whether the id is already listed; a repeated call adds the
        // id again and counts it twice.
        _generatedInvoiceIds.Add(generatedInvoiceId);
        LastGeneratedDate = generatedDate;
        GeneratedCount++;

        // The date advances before the occurrence-count check. If both end conditions are met,
        // Complete runs once, because it returns early once the status is terminal.
        AdvanceToNextGenerationDate();

        // Check if we should complete the schedule
        if (EndAfterOccurrences.HasValue && GeneratedCount >= EndAfterOccurrences.Value)
        {
            Complete();
        }

        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceGeneratedEvent(Id, generatedInvoiceId, invoiceNumber, generatedDate, GeneratedCount));
    }

    public void Cancel(string? reason = null)
    {
        Guard.Require(Status.CanCancel(), "Schedule cannot be cancelled in its current status.");

        Status = RecurringInvoiceStatus.Cancelled;
        IncrementVersion();

        AddDomainEvent(new RecurringInvoiceCancelledEvent(Id, reason));
    }

    private void Complete()
    {
        // Keeps a cancelled schedule from being overwritten as completed and stops a second ended
        // event.
        if (Status.IsTerminal())
            return;

        // No IncrementVersion here; every caller increments the version after Complete.
        Status = RecurringInvoiceStatus.Completed;

        AddDomainEvent(new RecurringInvoiceEndedEvent(Id, GeneratedCount, Status));
    }

    // Generation logic
    public bool ShouldGenerateOn(DateOnly today)
    {
        if (!Status.CanGenerate())
            return false;

        // Checked before Total, so an empty template never reaches the tax and sum calculations.
        if (_templateLineItems.Count == 0)
            return false;

        // A schedule that totals zero would generate an empty invoice — skip it rather than pile up
        // worthless sheets (a genuine $0 schedule can be toggled off instead).
        if (Total.IsZero)
            return false;

        // Due within the forward window: an occurrence whose NextGenerationDate falls within
        // DaysBeforeDue days of today is generated now rather than waiting for that day.
        var horizon = today.AddDays(DaysBeforeDue);
        return NextGenerationDate <= horizon;
    }

    /// <summary>
    /// Upcoming generation (invoice) dates starting at <see cref="NextGenerationDate"/>, at most
    /// <paramref name="count"/> of them, respecting the end-condition. This is the schedule *cadence* —
    /// the exact dates the run emits on.
    /// </summary>
    public IReadOnlyList<DateOnly> PreviewNextGenerationDates(int count)
    {
        if (count <= 0)
            return Array.Empty<DateOnly>();

        // A bounded end-condition (EndAfterOccurrences) caps how many dates can ever be
        // emitted going forward, so never list dates that can't actually generate — otherwise
        // a schedule with N remaining occurrences would preview N+1, exceeding its end
        // count and contradicting the form's "limits the total to N occurrences" hint.
        var emissionLimit = EndAfterOccurrences.HasValue
            ? Math.Max(0, EndAfterOccurrences.Value - GeneratedCount)
            : int.MaxValue;

        var dates = new List<DateOnly>();
        var date = NextGenerationDate;

        while (dates.Count < count && dates.Count < emissionLimit)
        {
            // The end date is inclusive; a date that equals EndDate is still listed.
            if (EndDate.HasValue && date > EndDate.Value)
                break;

            dates.Add(date);
            var next = CalculateNextGenerationDate(date);
            // Stops if a calculation fails to move forward, which would otherwise repeat the same
            // date until count is reached.
            if (next <= date) break; // guard against a non-advancing schedule

            date = next;
        }

        return dates;
    }

    /// <summary>
    /// True when nothing has been generated yet and the first generation date falls in a later
    /// period than the start date, so the start period itself gets no invoice.
    /// </summary>
    public bool FirstGenerationSkipsCurrentPeriod
        => GeneratedCount == 0 && !IsSamePeriod(StartDate, NextGenerationDate);

    private bool IsSamePeriod(DateOnly a, DateOnly b) => Frequency switch
    {
        ScheduleFrequency.Daily => a == b,
        ScheduleFrequency.Weekly or ScheduleFrequency.BiWeekly => StartOfWeek(a) == StartOfWeek(b),
        ScheduleFrequency.Monthly => a.Year == b.Year && a.Month == b.Month,
        ScheduleFrequency.Quarterly => a.Year == b.Year && (a.Month - 1) / 3 == (b.Month - 1) / 3,
        ScheduleFrequency.Annually => a.Year == b.Year,
        _ => a == b,
    };

    private static DateOnly StartOfWeek(DateOnly date)
        => date.AddDays(-(int)date.DayOfWeek);

    private void AdvanceToNextGenerationDate()
    {
        NextGenerationDate = CalculateNextGenerationDate(NextGenerationDate);

        // Check if we've gone past the end date
        if (EndDate.HasValue && NextGenerationDate > EndDate.Value)
        {
            Complete();
        }
    }

    private void RecalculateNextGenerationDate()
    {
        // Advance from the last generation when there is one; otherwise the first occurrence
        // on or after the start date applies.
        NextGenerationDate = LastGeneratedDate.HasValue
            ? CalculateNextGenerationDate(LastGeneratedDate.Value)
            : FirstOccurrenceOnOrAfter(StartDate);
    }

    /// <summary>
    /// The first occurrence on or after the given date, for frequencies whose occurrences
    /// fall at a fixed day within their period — so a start date that is not itself an
    /// occurrence still fires on its actual occurrence rather than immediately. Other
    /// frequencies keep start-date-first behaviour.
    /// </summary>
    private DateOnly FirstOccurrenceOnOrAfter(DateOnly from)
    {
        // For weekly and monthly rules this is the occurrence inside from's own period. If that
        // date is before from, one cadence step moves past it. Example: monthly on the 5th with a
        // start on the 10th gives the 5th of the next Interval month.
        var occurrence = OccurrenceWithinPeriodOf(from);
        return occurrence >= from ? occurrence : CalculateNextGenerationDate(occurrence);
    }

    /// <summary>
    /// The occurrence a weekly or monthly schedule fires on within the period containing the given
    /// date. Other frequencies, and weekly schedules without a weekday, use the date itself.
    /// </summary>
    private DateOnly OccurrenceWithinPeriodOf(DateOnly date) => Frequency switch
    {
        ScheduleFrequency.Weekly or ScheduleFrequency.BiWeekly when DayOfWeek.HasValue
            => date.AddDays((((int)DayOfWeek.Value - (int)date.DayOfWeek) + 7) % 7),
        ScheduleFrequency.Monthly when WeekOrdinal.HasValue && DayOfWeek.HasValue
            => GetNthDayOfWeekInMonth(date.Year, date.Month, DayOfWeek.Value, WeekOrdinal.Value),
        ScheduleFrequency.Monthly when DayOfMonth.HasValue
            => GetDayOfMonth(date.Year, date.Month, DayOfMonth.Value),
        ScheduleFrequency.Monthly
            => GetDayOfMonth(date.Year, date.Month, StartDate.Day),
        _ => date,
    };

    private void RecalculateNextGenerationDateFrom(DateOnly fromDate)
    {
        // Walks from StartDate, not from the stored next date, so Resume realigns to the original
        // cadence. The result is the first cadence date on or after fromDate.
        var candidate = StartDate;

        while (candidate < fromDate)
        {
            candidate = CalculateNextGenerationDate(candidate);
            // Stops the walk at the largest date so it can't loop without end.
            if (candidate == DateOnly.MaxValue) break; // guard against overflow
        }

        NextGenerationDate = candidate;
    }

    private DateOnly CalculateNextGenerationDate(DateOnly afterDate)
    {
        return Frequency switch
        {
            ScheduleFrequency.Daily => CalculateNextDaily(afterDate),
            ScheduleFrequency.Weekly => CalculateNextWeekly(afterDate),
            ScheduleFrequency.BiWeekly => CalculateNextBiWeekly(afterDate),
            ScheduleFrequency.Monthly => CalculateNextMonthly(afterDate),
            ScheduleFrequency.Quarterly => CalculateNextQuarterly(afterDate),
            ScheduleFrequency.Annually => CalculateNextAnnually(afterDate),
            _ => afterDate.AddDays(Interval)
        };
    }

    private DateOnly CalculateNextDaily(DateOnly afterDate)
    {
        return afterDate.AddDays(Interval);
    }

    private DateOnly CalculateNextWeekly(DateOnly afterDate)
    {
        // Advance the week first, THEN snap forward to the scheduled weekday, so a date that
        // already falls on the scheduled weekday still advances a whole interval.
        var date = afterDate.AddDays(Interval * 7);

        if (DayOfWeek.HasValue)
        {
            // Days forward to the next scheduled weekday, 0 when the date already falls on it.
            // Example: a Friday (5) with Monday (1) scheduled gives (1 - 5 + 7) % 7 = 3.
            var daysToAdd = ((int)DayOfWeek.Value - (int)date.DayOfWeek + 7) % 7;
            // AddDays(Interval * 7) is always later than afterDate for a positive Interval, so
            // this branch never fires while Interval stays positive, which SetInterval and Create
            // both ensure.
            if (daysToAdd == 0 && date <= afterDate)
                daysToAdd = 7;
            date = date.AddDays(daysToAdd);
        }

        return date;
    }

    private DateOnly CalculateNextBiWeekly(DateOnly afterDate)
    {
        // Uses the weekly step, so the gap is Interval * 7 days. Create sets
        // Interval to 2 for BiWeekly, which makes the default gap 14 days.
        return CalculateNextWeekly(afterDate);
    }

    private DateOnly CalculateNextMonthly(DateOnly afterDate)
    {
        // AddMonths clamps to the target month's length, but only the year and month are used; the
        // day is chosen below, so a Jan 31 start still gives Feb 28/29 and then Mar 31 rather than
        // drifting to the 28th.
        var nextMonth = afterDate.AddMonths(Interval);

        if (WeekOrdinal.HasValue && DayOfWeek.HasValue)
        {
            return GetNthDayOfWeekInMonth(nextMonth.Year, nextMonth.Month, DayOfWeek.Value, WeekOrdinal.Value);
        }

        if (DayOfMonth.HasValue)
        {
            return GetDayOfMonth(nextMonth.Year, nextMonth.Month, DayOfMonth.Value);
        }

        // Without a day rule the start date's day is reused each month, capped at the month
        // length: a start on the 31st gives Apr 30, then May 31.
        return GetDayOfMonth(nextMonth.Year, nextMonth.Month, StartDate.Day);
    }

    private DateOnly CalculateNextQuarterly(DateOnly afterDate)
    {
        // Move forward by whole months so quarterly schedules keep their month and ordinal day.
        var nextPeriod = afterDate.AddMonths(3 * Interval);
        if (DayOfMonth.HasValue)
            return GetDayOfMonth(nextPeriod.Year, nextPeriod.Month, DayOfMonth.Value);

        return GetDayOfMonth(nextPeriod.Year, nextPeriod.Month, StartDate.Day);
    }

    private DateOnly CalculateNextAnnually(DateOnly afterDate)
    {
        var nextYear = afterDate.AddYears(Interval);

        // Preserve original day-of-month (handles Feb 29 for leap years)
        if (StartDate.Month == 2 && StartDate.Day == 29)
        {
            return DateTime.IsLeapYear(nextYear.Year)
                ? new DateOnly(nextYear.Year, 2, 29)
                : new DateOnly(nextYear.Year, 2, 28);
        }

        // Uses the start date's month and day, not afterDate's. Any generation date that isn't on
        // that month and day snaps back to the anniversary in the following year.
        return new DateOnly(nextYear.Year, StartDate.Month, StartDate.Day);
    }

    private static DateOnly GetDayOfMonth(int year, int month, int dayOfMonth)
    {
        var daysInMonth = DateTime.DaysInMonth(year, month);

        // Handle -1 as last day of month
        if (dayOfMonth == -1)
            return new DateOnly(year, month, daysInMonth);

        // Cap at last day of month
        var actualDay = Math.Min(dayOfMonth, daysInMonth);
        return new DateOnly(year, month, actualDay);
    }

    /// <summary>
    /// Nth weekday of a month; ordinal -1 means the last one. An ordinal past the month's last
    /// match (e.g. 5 in a month with four Thursdays) falls back to the last match, so the date
    /// never leaves the month.
    /// </summary>
    private static DateOnly GetNthDayOfWeekInMonth(int year, int month, DayOfWeek dayOfWeek, int weekOrdinal)
    {
        var daysInMonth = DateTime.DaysInMonth(year, month);

        // Handle last occurrence (-1) — walk backwards from the last day of the month.
        if (weekOrdinal == -1)
        {
            var lastDay = new DateOnly(year, month, daysInMonth);
            // Days to step back from the month's last day to the target weekday. Example: last day
            // is a Saturday (6) and the target is Thursday (4), so (6 - 4 + 7) % 7 = 2 and the
            // result is two days earlier.
            var backToTarget = ((int)lastDay.DayOfWeek - (int)dayOfWeek + 7) % 7;
            return lastDay.AddDays(-backToTarget);
        }

        // Find the first occurrence of dayOfWeek in the month.
        var firstDayOfMonth = new DateOnly(year, month, 1);
        // Days from the 1st to the first target weekday, 0 when the 1st already matches. Example:
        // the 1st is a Wednesday (3) and the target is Monday (1), so (1 - 3 + 7) % 7 = 5 and the
        // first Monday is the 6th.
        var daysToAdd = ((int)dayOfWeek - (int)firstDayOfMonth.DayOfWeek + 7) % 7;
        var firstOccurrence = firstDayOfMonth.AddDays(daysToAdd);

        // Calculate nth occurrence
        var targetDate = firstOccurrence.AddDays((weekOrdinal - 1) * 7);

        // If the target date moved into the next month (e.g. 5th Thursday that doesn't
        // exist), snap back to the last occurrence of that weekday in the month rather than
        // generating an invoice outside the intended month.
        if (targetDate.Month != month)
            return GetNthDayOfWeekInMonth(year, month, dayOfWeek, -1);

        return targetDate;
    }

    private void EnsureCanEdit()
    {
        Guard.Require(CanEdit, "Schedule cannot be edited after it has ended or been cancelled.");
    }
}
