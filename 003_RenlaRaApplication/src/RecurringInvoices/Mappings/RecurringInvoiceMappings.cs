/*
 * Converts recurring invoice schedules, their template line items and the invoices they produced
 * into DTOs for reading. The caller supplies the customer and lookup dictionaries for services,
 * categories and billed installment numbers by run. When a lookup is missing, the matching names
 * are left empty or null and billed counts fall to zero, so the mapping never fails for that
 * reason. The full schedule mapping passes the same dictionaries to the line item mapping, and
 * both schedule mappings measure dates against the local current day at the moment of the call.
 */
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.RecurringInvoices.Mappings;

public static class RecurringInvoiceMappings
{
    /// <summary>
    /// Builds the full detail DTO. All lookups are optional, and each template line is mapped
    /// through the line item overload with the same three dictionaries, so names and installment
    /// progress resolve only for keys the caller loaded.
    /// </summary>
    public static RecurringInvoiceDto ToDto(
        this RecurringInvoice entity,
        Customer? customer = null,
        IDictionary<Guid, Service>? services = null,
        IDictionary<Guid, Category>? categories = null,
        IReadOnlyDictionary<Guid, IReadOnlyList<int>>? billedByRun = null)
    {
        // Reads the local machine date once, so the days count and the due check below agree even
        // if the call crosses midnight.
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Counts whole days from today to the next generation. For example, a next date three days
        // ahead gives 3, today gives 0, and a date two days past gives -2, so overdue schedules
        // show negative values.
        var daysUntilNext = entity.NextGenerationDate.DayNumber - today.DayNumber;

        return new RecurringInvoiceDto
        {
            Id = entity.Id.Value,
            CustomerId = entity.CustomerId.Value,
            CustomerName = customer?.Name ?? string.Empty,
            CustomerEmail = customer?.Email,
            Name = entity.Name,
            Notes = entity.Notes,
            Terms = entity.Terms,
            TaxRate = entity.TaxRate,
            ApplyTax = entity.ApplyTax,
            PaymentTermsDays = entity.PaymentTermsDays,
            Frequency = entity.Frequency,
            FrequencyDisplayName = entity.Frequency.GetDisplayName(),
            Interval = entity.Interval,
            StartDate = entity.StartDate,
            EndDate = entity.EndDate,
            EndAfterOccurrences = entity.EndAfterOccurrences,
            DayOfMonth = entity.DayOfMonth,
            DayOfWeek = entity.DayOfWeek,
            WeekOrdinal = entity.WeekOrdinal,
            Status = entity.Status,
            StatusDisplayName = entity.Status.GetDisplayName(),
            StatusColor = entity.Status.GetColorCode(),
            NextGenerationDate = entity.NextGenerationDate,
            LastGeneratedDate = entity.LastGeneratedDate,
            AutoSend = entity.AutoSend,
            SendMode = entity.SendMode,
            SendOffsetDays = entity.SendOffsetDays,
            CcEmail = entity.CcEmail,
            BccEmail = entity.BccEmail,
            DaysBeforeDue = entity.DaysBeforeDue,
            GeneratedCount = entity.GeneratedCount,
            PausedDate = entity.PausedDate,
            TemplateLineItems = entity.TemplateLineItems
                .Select(li => li.ToDto(services, categories, billedByRun))
                .ToList(),
            Subtotal = entity.Subtotal.Amount,
            TaxableSubtotal = entity.TaxableSubtotal.Amount,
            TaxAmount = entity.TaxAmount.Amount,
            Total = entity.Total.Amount,
            LineItemCount = entity.LineItemCount,
            IsActive = entity.IsActive,
            IsPaused = entity.IsPaused,
            HasEnded = entity.HasEnded,
            CanEdit = entity.CanEdit,
            RemainingOccurrences = entity.RemainingOccurrences,
            HasEndCondition = entity.HasEndCondition,
            DaysUntilNextGeneration = daysUntilNext,
            IsDueForGeneration = entity.ShouldGenerateOn(today),
            GeneratedInvoiceIds = entity.GeneratedInvoiceIds.Select(id => id.Value).ToList(),
            CreatedAt = entity.CreatedAt,
            ModifiedAt = entity.ModifiedAt
        };
    }

    /// <summary>
    /// Lighter mapping for list views. It takes no service, category or billed lookups and maps no
    /// line items, but it computes the days until the next generation in the same way as the detail
    /// mapping.
    /// </summary>
    public static RecurringInvoiceListItemDto ToListItemDto(this RecurringInvoice entity, Customer? customer = null)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var daysUntilNext = entity.NextGenerationDate.DayNumber - today.DayNumber;

        return new RecurringInvoiceListItemDto
        {
            Id = entity.Id.Value,
            CustomerId = entity.CustomerId.Value,
            CustomerName = customer?.Name ?? string.Empty,
            Name = entity.Name,
            Frequency = entity.Frequency,
            FrequencyDisplayName = entity.Frequency.GetDisplayName(),
            Status = entity.Status,
            StatusDisplayName = entity.Status.GetDisplayName(),
            StatusColor = entity.Status.GetColorCode(),
            NextGenerationDate = entity.NextGenerationDate,
            DaysUntilNextGeneration = daysUntilNext,
            Total = entity.Total.Amount,
            AutoSend = entity.AutoSend,
            GeneratedCount = entity.GeneratedCount,
            IsActive = entity.IsActive,
            IsPaused = entity.IsPaused,
            HasEnded = entity.HasEnded,
            PausedDate = entity.PausedDate,
            ModifiedAt = entity.ModifiedAt
        };
    }

    public static RecurringInvoiceLineItemDto ToDto(
        this RecurringInvoiceLineItem entity,
        IDictionary<Guid, Service>? services = null,
        IDictionary<Guid, Category>? categories = null,
        IReadOnlyDictionary<Guid, IReadOnlyList<int>>? billedByRun = null)
    {
        // The service name stays null unless the line has a service id, a dictionary was given and
        // the dictionary holds that id; a stale or missing id does not throw.
        string? serviceName = null;
        if (entity.ServiceId is not null && services is not null &&
            services.TryGetValue(entity.ServiceId.Value, out var service))
        {
            serviceName = service.Name;
        }

        // The category name uses the same three-part rule as the service name.
        string? categoryName = null;
        if (entity.CategoryId is not null && categories is not null &&
            categories.TryGetValue(entity.CategoryId.Value, out var category))
        {
            categoryName = category.Name;
        }

        var installment = entity.Installment;
        // Uses the billed numbers for this line's run only when the line has an installment plan
        // and the caller's map has its run id. Otherwise an empty list is used, so the billed
        // count is 0 and the finished check is judged as if nothing had been billed. For example,
        // a map entry of [1, 2, 3] gives a billed count of 3.
        var billedNumbers = installment is not null
            && (billedByRun?.TryGetValue(installment.RunId, out var numbers) ?? false)
                ? numbers
                : (IReadOnlyList<int>)Array.Empty<int>();

        // For lines without an installment plan, the installment amounts and count come out null,
        // the append-counter flag falls back to true and the finished flag to false.
        return new RecurringInvoiceLineItemDto
        {
            Id = entity.Id.Value,
            LineNumber = entity.LineNumber,
            ServiceId = entity.ServiceId?.Value,
            ServiceName = serviceName,
            Description = entity.Description,
            Details = entity.Details,
            Quantity = entity.Quantity,
            UnitLabel = entity.UnitLabel,
            Rate = entity.Rate.Amount,
            Amount = entity.Amount.Amount,
            CategoryId = entity.CategoryId?.Value,
            CategoryName = categoryName,
            IsTaxable = entity.IsTaxable,
            IsFromService = entity.IsFromService,
            FormattedQuantity = entity.FormattedQuantity,
            InstallmentTotal = installment?.Total.Amount,
            InstallmentCount = installment?.Count,
            InstallmentAppendCounter = installment?.AppendCounter ?? true,
            InstallmentRegularAmount = installment?.RegularAmount.Amount,
            InstallmentFinalAmount = installment?.FinalAmount.Amount,
            InstallmentBilledCount = billedNumbers.Count,
            IsInstallmentFinished = installment?.IsFinished(billedNumbers) ?? false,
            InstallmentWarningDismissed = entity.InstallmentWarningDismissed
        };
    }

    /// <summary>
    /// Maps an invoice that a schedule created. Status is sent as the enum member's name, and
    /// IsPaid is true only for the Paid status, so partly paid invoices report false.
    /// </summary>
    public static GeneratedInvoiceListItemDto ToGeneratedListItemDto(this Invoice invoice)
    {
        return new GeneratedInvoiceListItemDto
        {
            InvoiceId = invoice.Id.Value,
            InvoiceNumber = invoice.InvoiceNumber,
            IssueDate = invoice.IssueDate,
            DueDate = invoice.DueDate,
            Status = invoice.Status.ToString(),
            StatusDisplayName = invoice.StatusDisplayName,
            StatusColor = invoice.Status.GetStatusColor(),
            Total = invoice.Total.Amount,
            AmountPaid = invoice.AmountPaid.Amount,
            AmountDue = invoice.AmountDue.Amount,
            IsPaid = invoice.Status == Domain.Invoicing.InvoiceStatus.Paid,
            IsOverdue = invoice.IsOverdue
        };
    }

}
