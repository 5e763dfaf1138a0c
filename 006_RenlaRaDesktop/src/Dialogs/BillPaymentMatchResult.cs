/*
 * Pairs a match decision with a transaction id, which the factories set only when linking and
 * otherwise leave null.
 */
using System;
namespace RenlaRa.Desktop.Dialogs;

public record BillPaymentMatchResult(BillPaymentMatchDecision Decision, Guid? LinkedTransactionId = null)
{
    /// <summary>
    /// Each access builds a new instance, but record value equality still makes two of them compare
    /// equal.
    /// </summary>
    public static BillPaymentMatchResult Cancelled => new(BillPaymentMatchDecision.Cancel);
    public static BillPaymentMatchResult CreatedNew => new(BillPaymentMatchDecision.CreateNew);
    public static BillPaymentMatchResult Linked(Guid transactionId) =>
        new(BillPaymentMatchDecision.LinkToExisting, transactionId);
}
