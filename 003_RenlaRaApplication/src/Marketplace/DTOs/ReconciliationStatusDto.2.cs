/*
 * Settable deposit status; IsMatched is stored as given, not derived from NetPayout.
 */
namespace RenlaRa.Application.Marketplace.DTOs
{
    public record ReconciliationStatusDto
    {
        public DateOnly? DepositDate { get; set; }
        public decimal NetPayout { get; set; }
        public bool IsMatched { get; set; }
    }
}
