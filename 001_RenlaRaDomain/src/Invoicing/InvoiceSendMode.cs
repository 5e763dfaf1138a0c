/*
 * When an invoice is sent: manually, at generation, or some days later.
 */
namespace RenlaRa.Domain.Invoicing;

public enum InvoiceSendMode
{
    Manual,
    OnGeneration,
    DaysAfterGeneration
}
