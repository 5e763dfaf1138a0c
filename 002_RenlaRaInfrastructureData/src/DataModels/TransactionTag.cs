namespace RenlaRa.Infrastructure.Data.DataModels;

/// <summary>
/// One row of the Transactions–Tags join table, keyed by both raw Guids so the repositories can
/// add and remove tag links without loading the transaction aggregate.
/// </summary>
public class TransactionTag
{
    public Guid TransactionId { get; set; }

    public Guid TagId { get; set; }
}
