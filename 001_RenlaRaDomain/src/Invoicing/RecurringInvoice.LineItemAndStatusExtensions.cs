/*
 * Models one line of a recurring invoice template, along with the display and permission rules for
 * recurring invoice statuses. A line is built either as free text or from a Service, which
 * supplies the defaults; both factories go through one validating private constructor. Update
 * methods re-check their own limits and call UpdateModifiedTimestamp. Internal setters let
 * same-assembly code renumber a line, reattach it, or switch it into installment mode, where
 * quantity becomes 1 and the rate becomes the plan's regular payment. The status extensions map
 * each state to a label, a hex color and the actions it permits.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Invoicing;

public class RecurringInvoiceLineItem : Entity<RecurringInvoiceLineItemId>
{
    public RecurringInvoiceId RecurringInvoiceId { get; private set; } = null!;
    public int LineNumber { get; private set; }
    public ServiceId? ServiceId { get; private set; } // Null for free-text items
    public string Description { get; private set; } = string.Empty;
    public string? Details { get; private set; } // Free-form longer description (optional)
    public decimal Quantity { get; private set; }
    public string? UnitLabel { get; private set; } // Cached label like "hour", "session" for display
    public Money Rate { get; private set; } = null!;
    public CategoryId? CategoryId { get; private set; }
    public bool IsTaxable { get; private set; } = true;

    // Installment mode: when set, Quantity=1 and Rate always equals the computed per-occurrence payment
    private Guid? InstallmentRunId { get; set; }
    /// <summary>
    /// InstallmentRunId alone decides whether the line is in installment mode; these three columns
    /// only feed the plan rebuilt by Installment, and each has a default there when null.
    /// </summary>
    private decimal? InstallmentTotal { get; set; }
    private int? InstallmentCount { get; set; }
    private bool? InstallmentAppendCounter { get; set; }

    // Sticky per-line suppression of the installment adjustment warning;
    // reset whenever a different plan is applied.
    public bool InstallmentWarningDismissed { get; private set; }

    /// <summary>
    /// Rebuilds the plan from the stored columns on every read, always in USD. A missing total
    /// becomes 0, a missing count 0 and a missing append flag true; with no run id stored the
    /// result is null.
    /// </summary>
    public InstallmentPlan? Installment => InstallmentRunId is { } runId
        ? InstallmentPlan.Restore(
            runId,
            Money.USD(InstallmentTotal ?? 0m),
            InstallmentCount ?? 0,
            InstallmentAppendCounter ?? true)
        : null;

    public bool IsInstallment => InstallmentRunId is not null;

    // Computed properties
    public Money Amount => Rate.Multiply(Quantity);
    /// <summary>
    /// Without a unit label only the number is shown. Otherwise the label gets a plain "s" unless
    /// quantity equals 1, so 2.5 with "hour" gives "2.5 hours" and 1 gives "1 hour".
    /// </summary>
    public string FormattedQuantity
    {
        get
        {
            if (string.IsNullOrWhiteSpace(UnitLabel))
                return Quantity.ToString("G");

            return Quantity == 1
                ? $"{Quantity} {UnitLabel}"
                : $"{Quantity} {UnitLabel}s";
        }
    }

    public bool IsFromService => ServiceId is not null;

    private RecurringInvoiceLineItem() { } // EF Core

    /// <summary>
    /// Both factories pass through these checks: a positive line number, a non-blank description of
    /// up to 500 characters, a positive quantity and a non-negative rate. Only the description is
    /// trimmed.
    /// </summary>
    private RecurringInvoiceLineItem(
        RecurringInvoiceLineItemId id,
        RecurringInvoiceId recurringInvoiceId,
        int lineNumber,
        string description,
        decimal quantity,
        Money rate) : base(id)
    {
        Guard.NotNull(recurringInvoiceId, nameof(recurringInvoiceId));
        Guard.Require(lineNumber > 0, "Line number must be positive.");
        Guard.NotNullOrWhiteSpace(description, nameof(description));
        Guard.MaxLength(description, 500, nameof(description));
        Guard.Require(quantity > 0, "Quantity must be positive.");
        Guard.NotNull(rate, nameof(rate));
        Guard.Require(rate.Amount >= 0, "Rate cannot be negative.");

        RecurringInvoiceId = recurringInvoiceId;
        LineNumber = lineNumber;
        Description = description.Trim();
        Quantity = quantity;
        Rate = rate;
    }

    public static RecurringInvoiceLineItem CreateCustom(
        RecurringInvoiceId recurringInvoiceId,
        int lineNumber,
        string description,
        decimal quantity,
        Money rate,
        string? unitLabel = null,
        string? details = null,
        CategoryId? categoryId = null,
        bool isTaxable = true)
    {
        // The optional values are assigned in the initializer after the constructor's checks have
        // run; the unit label and details are trimmed only.
        return new RecurringInvoiceLineItem(
            RecurringInvoiceLineItemId.New(),
            recurringInvoiceId,
            lineNumber,
            description,
            quantity,
            rate)
        {
            UnitLabel = unitLabel?.Trim(),
            Details = details?.Trim(),
            CategoryId = categoryId,
            IsTaxable = isTaxable
        };
    }

    public static RecurringInvoiceLineItem CreateFromService(
        RecurringInvoiceId recurringInvoiceId,
        int lineNumber,
        Services.Service service,
        decimal quantity,
        Money? customRate = null,
        string? customDescription = null,
        string? details = null)
    {
        Guard.NotNull(service, nameof(service));

        // A supplied customRate overrides the service default. A blank or whitespace
        // customDescription falls back to the service name, which must then meet the 500-character
        // limit.
        var rate = customRate ?? service.DefaultRate;
        var description = string.IsNullOrWhiteSpace(customDescription)
            ? service.Name
            : customDescription;

        // The unit label, category and taxability always come from the service here, and the
        // update methods can change them afterwards.
        return new RecurringInvoiceLineItem(
            RecurringInvoiceLineItemId.New(),
            recurringInvoiceId,
            lineNumber,
            description,
            quantity,
            rate)
        {
            ServiceId = service.Id,
            UnitLabel = service.EffectiveUnitLabel,
            Details = details?.Trim(),
            CategoryId = service.DefaultCategoryId,
            IsTaxable = service.IsTaxable
        };
    }

    public void UpdateDescription(string description)
    {
        Guard.NotNullOrWhiteSpace(description, nameof(description));
        Guard.MaxLength(description, 500, nameof(description));
        Description = description.Trim();
        UpdateModifiedTimestamp();
    }

    public void UpdateDetails(string? details)
    {
        // Blank or whitespace details are stored as null; otherwise the trimmed text is capped at
        // 2000 characters.
        var trimmed = details?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 2000, nameof(trimmed));
        Details = trimmed;
        UpdateModifiedTimestamp();
    }

    public void UpdateQuantity(decimal quantity)
    {
        Guard.Require(quantity > 0, "Quantity must be positive.");
        Quantity = quantity;
        UpdateModifiedTimestamp();
    }

    public void UpdateRate(Money rate)
    {
        Guard.NotNull(rate, nameof(rate));
        Guard.Require(rate.Amount >= 0, "Rate cannot be negative.");
        Rate = rate;
        UpdateModifiedTimestamp();
    }

    public void UpdateUnitLabel(string? unitLabel)
    {
        // Blank labels become null; a non-blank label is trimmed and capped at 50 characters.
        var trimmed = unitLabel?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 50, nameof(trimmed));
        UnitLabel = trimmed;
        UpdateModifiedTimestamp();
    }

    public void SetCategory(CategoryId? categoryId)
    {
        CategoryId = categoryId;
        UpdateModifiedTimestamp();
    }

    public void SetTaxable(bool isTaxable)
    {
        IsTaxable = isTaxable;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Unlike the public setters, this does not update the modified timestamp; it only enforces a
    /// positive number.
    /// </summary>
    internal void SetLineNumber(int lineNumber)
    {
        Guard.Require(lineNumber > 0, "Line number must be positive.");
        LineNumber = lineNumber;
    }

    internal void SetRecurringInvoiceId(RecurringInvoiceId recurringInvoiceId)
    {
        Guard.NotNull(recurringInvoiceId, nameof(recurringInvoiceId));
        RecurringInvoiceId = recurringInvoiceId;
    }

    internal void ApplyInstallment(InstallmentPlan plan)
    {
        Guard.NotNull(plan, nameof(plan));
        // The dismissal flag is cleared only when the run id, total or count differs. Reapplying
        // the same plan, or changing only AppendCounter, leaves a dismissed warning dismissed.
        if (InstallmentRunId != plan.RunId
            || InstallmentTotal != plan.Total.Amount
            || InstallmentCount != plan.Count)
        {
            InstallmentWarningDismissed = false;
        }
        InstallmentRunId = plan.RunId;
        InstallmentTotal = plan.Total.Amount;
        InstallmentCount = plan.Count;
        InstallmentAppendCounter = plan.AppendCounter;
        // An installment line is always one unit at the plan's regular amount, which overwrites
        // any earlier quantity and rate.
        Quantity = 1;
        Rate = plan.RegularAmount;
        UpdateModifiedTimestamp();
    }

    internal void SetInstallmentWarningDismissed(bool dismissed)
    {
        InstallmentWarningDismissed = dismissed;
        UpdateModifiedTimestamp();
    }

}

/// <summary>Extension methods for <see cref="RecurringInvoiceStatus"/>.</summary>
public static class RecurringInvoiceStatusExtensions
{
    /// <summary>
    /// Any value not listed falls back to the enum member name.
    /// </summary>
    public static string GetDisplayName(this RecurringInvoiceStatus status) => status switch
    {
        RecurringInvoiceStatus.Active => "Active",
        RecurringInvoiceStatus.Paused => "Paused",
        RecurringInvoiceStatus.Completed => "Completed",
        RecurringInvoiceStatus.Cancelled => "Cancelled",
        _ => status.ToString()
    };

    /// <summary>
    /// Hex color for each status; any unlisted value gets the same gray as Completed.
    /// </summary>
    public static string GetColorCode(this RecurringInvoiceStatus status) => status switch
    {
        RecurringInvoiceStatus.Active => "#10B981", // green
        RecurringInvoiceStatus.Paused => "#F59E0B", // amber
        RecurringInvoiceStatus.Completed => "#6B7280", // gray
        RecurringInvoiceStatus.Cancelled => "#EF4444", // red
        _ => "#6B7280"
    };

    /// <summary>True while the aggregate may still be edited.</summary>
    public static bool CanEdit(this RecurringInvoiceStatus status)
        => status is RecurringInvoiceStatus.Active or RecurringInvoiceStatus.Paused;

    /// <summary>
    /// Pause and generation are allowed only from Active, and resume only from Paused; cancel, like
    /// edit, is allowed from Active or Paused.
    /// </summary>
    public static bool CanPause(this RecurringInvoiceStatus status)
        => status == RecurringInvoiceStatus.Active;

    public static bool CanResume(this RecurringInvoiceStatus status)
        => status == RecurringInvoiceStatus.Paused;

    public static bool CanCancel(this RecurringInvoiceStatus status)
        => status is RecurringInvoiceStatus.Active or RecurringInvoiceStatus.Paused;

    public static bool CanGenerate(this RecurringInvoiceStatus status)
        => status == RecurringInvoiceStatus.Active;

    // Completed / Cancelled: terminal.
    public static bool IsTerminal(this RecurringInvoiceStatus status)
        => status is RecurringInvoiceStatus.Completed or RecurringInvoiceStatus.Cancelled;
}
