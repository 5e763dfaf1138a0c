namespace RenlaRa.Domain.Invoicing;

using RenlaRa.Domain.Common;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

/// <summary>
/// Strongly-typed ID for InvoiceLineItem entities.
/// </summary>
public record InvoiceLineItemId : GuidStronglyTypedId
{
    public InvoiceLineItemId(Guid value) : base(value)
    {
    }

    public static InvoiceLineItemId New() => new(Guid.NewGuid());
    
    public static InvoiceLineItemId Empty => new(Guid.Empty);
}

/// <summary>
/// A line item on an invoice. Can be linked to a service or custom.
/// </summary>
public class InvoiceLineItem : Entity<InvoiceLineItemId>
{
    /// <summary>
    /// The invoice this line item belongs to.
    /// </summary>
    public InvoiceId InvoiceId { get; private set; }

    /// <summary>
    /// Line number for ordering.
    /// </summary>
    public int LineNumber { get; private set; }

    /// <summary>
    /// Optional reference to a service (null for custom line items).
    /// </summary>
    public ServiceId? ServiceId { get; private set; }

    /// <summary>
    /// Description of the line item.
    /// </summary>
    public string Description { get; private set; }

    /// <summary>
    /// Optional detailed/long-form text shown beneath the description on the invoice.
    /// e.g. hours breakdown, sprint context. Distinct from <see cref="Description"/>,
    /// which is the short title. Null when the line is just a title.
    /// </summary>
    public string? Details { get; private set; }

    /// <summary>
    /// Quantity of units billed.
    /// </summary>
    public decimal Quantity { get; private set; }

    /// <summary>
    /// Optional unit label (Hour, Item, Month, Each, etc.) for display.
    /// </summary>
    public string? UnitLabel { get; private set; }

    /// <summary>
    /// Unit rate (price per quantity).
    /// </summary>
    public Money Rate { get; private set; }

    /// <summary>
    /// Amount for this line = Quantity × Rate. Computed.
    /// </summary>
    public Money Amount => Rate.Multiply(Quantity);

    /// <summary>
    /// Optional category for income classification.
    /// </summary>
    public CategoryId? CategoryId { get; private set; }

    /// <summary>
    /// Installment run this line belongs to. Null for normal lines
    /// (from a Service or typed by the user).
    /// </summary>
    public Guid? InstallmentRunId { get; private set; }

    /// <summary>
    /// 1-based installment number within the run. Null for normal lines.
    /// </summary>
    public int? InstallmentNumber { get; private set; }

    private InvoiceLineItem() { } // EF Core

    private InvoiceLineItem(
        InvoiceLineItemId id,
        InvoiceId invoiceId,
        int lineNumber,
        string description,
        decimal quantity,
        Money rate) : base(id)
    {
        Guard.NotNull(invoiceId, nameof(invoiceId));
        // Line numbers start at 1; Invoice renumbers through SetLineNumber, which enforces the
        // same lower bound.
        Guard.Require(lineNumber > 0, "Line number must be positive.");
        Guard.NotNullOrWhiteSpace(description, nameof(description));
        Guard.MaxLength(description, 500, nameof(description));
        // Zero quantity is rejected as well as negatives, so a line can never contribute an amount
        // by quantity 0; a zero rate is allowed instead.
        Guard.Require(quantity > 0, "Quantity must be positive.");
        Guard.NotNull(rate, nameof(rate));
        Guard.Require(rate.Amount >= 0, "Rate cannot be negative.");

        InvoiceId = invoiceId;
        LineNumber = lineNumber;
        // The length check runs on the untrimmed text, so padding counts toward the 500 limit even
        // though it is removed before storing.
        Description = description.Trim();
        Quantity = quantity;
        Rate = rate;
    }

    /// <summary>
    /// Creates a custom line item (not linked to a service). Defaults to taxable.
    /// </summary>
    public static InvoiceLineItem CreateCustom(
        InvoiceId invoiceId,
        int lineNumber,
        string description,
        decimal quantity,
        Money rate,
        string? unitLabel = null,
        string? details = null,
        CategoryId? categoryId = null,
        bool isTaxable = true)
    {
        // Unit label and details are only trimmed here, with no length or blank checks; "  "
        // becomes an empty string rather than null, unlike the Update methods.
        return new InvoiceLineItem(InvoiceLineItemId.New(), invoiceId, lineNumber, description, quantity, rate)
        {
            UnitLabel = unitLabel?.Trim(),
            Details = details?.Trim(),
            CategoryId = categoryId,
            IsTaxable = isTaxable
        };
    }

    /// <summary>
    /// Creates a line item from a service. Defaults rate from the service if
    /// customRate is null; copies the service's IsTaxable flag.
    /// </summary>
    public static InvoiceLineItem CreateFromService(
        InvoiceId invoiceId,
        int lineNumber,
        Service service,
        decimal quantity,
        Money? customRate = null,
        string? customDescription = null,
        string? details = null)
    {
        Guard.NotNull(service, nameof(service));

        // An explicit customRate wins even if it is zero; the service default is used only when
        // the argument is null.
        var rate = customRate ?? service.DefaultRate;
        // A blank custom description falls back to the service name, so callers cannot store a
        // whitespace description through this path.
        var description = string.IsNullOrWhiteSpace(customDescription) ? service.Name : customDescription;

        return new InvoiceLineItem(InvoiceLineItemId.New(), invoiceId, lineNumber, description, quantity, rate)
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

    /// <summary>
    /// Sets (or clears) the long-form detail text shown beneath the description.
    /// </summary>
    public void UpdateDetails(string? details)
    {
        // Whitespace-only input is normalized to null so "no details" has one representation; the
        // 2000 limit applies to the trimmed text.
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
        // Same positivity rule as construction, so Amount stays strictly tied to a positive
        // quantity.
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
        // Blank labels become null, which makes FormattedQuantity fall back to the bare number.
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
    /// Used by Invoice to renumber line items after add/remove.
    /// </summary>
    internal void SetLineNumber(int lineNumber)
    {
        Guard.Require(lineNumber > 0, "Line number must be positive.");
        LineNumber = lineNumber;
    }

    internal void SetInvoiceId(InvoiceId invoiceId)
    {
        Guard.NotNull(invoiceId, nameof(invoiceId));
        InvoiceId = invoiceId;
    }

    /// <summary>
    /// Both values are set together so a line is either fully linked to an installment run or not
    /// at all.
    /// </summary>
    internal void LinkInstallment(Guid runId, int installmentNumber)
    {
        Guard.Require(runId != Guid.Empty, "Installment run id is required.");
        Guard.Require(installmentNumber > 0, "Installment number must be positive.");
        InstallmentRunId = runId;
        InstallmentNumber = installmentNumber;
    }

    /// <summary>
    /// Check if this line item is from a service.
    /// </summary>
    public bool IsFromService => ServiceId != null;

    /// <summary>
    /// Tax capability flag. When computing the invoice's tax summary, lines
    /// with IsTaxable == false are excluded. Defaults to true; set false for
    /// reimbursables, prepaid items, etc. For service lines the value is
    /// copied from the Service when the line is created.
    /// </summary>
    public bool IsTaxable { get; private set; } = true;

    /// <summary>
    /// Formatted quantity display (e.g., "5" or "5 Hours").
    /// </summary>
    public string FormattedQuantity
    {
        get
        {
            if (string.IsNullOrWhiteSpace(UnitLabel))
            {
                // "G" keeps the decimal's stored scale, so 5.00 renders as "5.00", not "5".
                return Quantity.ToString("G");
            }
            
            // Pluralize if quantity != 1
            var label = Quantity == 1 ? UnitLabel : $"{UnitLabel}s";
            return $"{Quantity} {label}";
        }
    }
}
