namespace RenlaRa.Domain.Amazon;

// Taken out of AmazonOrder.2.cs, which is not built (it holds another AmazonOrder; AmazonOrder.cs is built).
/// <summary>Delivery/order status reported by the extension</summary>
public enum AmazonOrderStatus
{
    /// <summary>
    /// Values are persisted as numbers; reordering them would change the meaning of stored rows.
    /// </summary>
    Pending = 0,
    Shipped = 1,
    Delivered = 2,
    Returned = 3,
    Cancelled = 4,
    Refunded = 5,
    Unknown = 6
}
