namespace RenlaRa.Domain.Amazon;

/// <summary>
/// Join entity linking Amazon charges to orders (many-to-many).
/// </summary>
public class AmazonChargeOrder
{
    public AmazonChargeId ChargeId { get; private set; }
    public AmazonOrderId OrderId { get; private set; }

    /// <summary>
    /// Navigation property to the charge.
    /// </summary>
    public AmazonCharge Charge { get; private set; } = null!;

    /// <summary>
    /// Navigation property to the order.
    /// </summary>
    public AmazonOrder Order { get; private set; } = null!;

    /// <summary>
    /// The parameterless constructor sets Empty ids so the non-nullable properties are never null
    /// before the ORM fills them.
    /// </summary>
    private AmazonChargeOrder()
    {
        ChargeId = AmazonChargeId.Empty;
        OrderId = AmazonOrderId.Empty;
    }

    /// <summary>
    /// No validation here; callers must pass real ids, and the navigation properties stay unset
    /// until loaded.
    /// </summary>
    public static AmazonChargeOrder Create(AmazonChargeId chargeId, AmazonOrderId orderId)
    {
        return new AmazonChargeOrder
        {
            ChargeId = chargeId,
            OrderId = orderId
        };
    }
}
