using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing;

/// <summary>
/// The recurring runner's installment handling, as a pure function so the
/// decision is testable without a database. Given the draft it is about to append to
/// and the template line, decide whether the next installment is billed into it.
/// </summary>
public static class InstallmentBilling
{
    /// <summary>
    /// Bills the next installment of the template line's plan into <paramref name="invoice"/>.
    /// </summary>
    /// <param name="invoice">The invoice the runner is about to write. Only an editable invoice takes a new line.</param>
    /// <param name="templateLine">The template's line for this schedule.</param>
    /// <param name="billedNumbers">
    /// Installment numbers already billed by this schedule. The billed number is added to it.
    /// </param>
    /// <returns>The installment number billed into <paramref name="invoice"/>, or <c>null</c>.</returns>
    public static int? TryBill(
        Invoice invoice,
        RecurringInvoiceLineItem templateLine,
        ISet<int> billedNumbers)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        ArgumentNullException.ThrowIfNull(templateLine);
        ArgumentNullException.ThrowIfNull(billedNumbers);

        // A template line with no installment plan is not billed here, so the caller is left to
        // bill it in its usual way.
        if (templateLine.Installment is not { } plan)
            return null;

        // A finalized or otherwise locked invoice takes no new line; the plan stays where it was
        // and the number is billed on a later run.
        if (!invoice.CanEdit)
            return null;

        // An invoice carries at most one installment of a given plan.
        if (invoice.HasInstallmentRun(plan.RunId))
            return null;

        // A copy is passed so the plan reads a fixed list; null means every number from 1 to Count
        // is already billed.
        int? billed = plan.NextNumber(billedNumbers.ToList());
        if (billed is not { } number)
            return null;

        invoice.AddInstallmentLineItem(
            plan.Describe(templateLine.Description, number),
            plan.AmountFor(number),
            templateLine.Details,
            templateLine.CategoryId,
            templateLine.IsTaxable,
            plan.RunId,
            number);

        // The number is recorded only after the line is added, so a throw while adding leaves the
        // set unchanged and the number is retried.
        billedNumbers.Add(number);
        return number;
    }
}
