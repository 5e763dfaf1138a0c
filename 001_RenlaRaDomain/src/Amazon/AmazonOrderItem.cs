using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Amazon;

/// <summary>
/// Strongly-typed ID for AmazonOrderItem.
/// </summary>
public record AmazonOrderItemId(Guid Value) : GuidStronglyTypedId(Value)
{
    public static AmazonOrderItemId New() => new(Guid.NewGuid());
    public static AmazonOrderItemId Empty => new(Guid.Empty);
}

/// <summary>
/// Domain entity for an individual item within an Amazon order.
/// Multiple items from the same order can be categorized differently when splitting.
/// </summary>
public class AmazonOrderItem : Entity<AmazonOrderItemId>
{
    public AmazonOrderId OrderId { get; private set; }

    /// <summary>
    /// Product title/name from Amazon.
    /// </summary>
    public string ProductTitle { get; private set; }

    /// <summary>
    /// ASIN (Amazon Standard Identification Number).
    /// </summary>
    public string? ASIN { get; private set; }

    /// <summary>
    /// Quantity ordered.
    /// </summary>
    public int Quantity { get; private set; }

    /// <summary>
    /// Unit price for this item.
    /// </summary>
    public decimal UnitPrice { get; private set; }

    /// <summary>
    /// Total for this line item (Qty × Unit Price).
    /// </summary>
    public decimal ItemTotal { get; private set; }

    /// <summary>
    /// Tax attributed to this item.
    /// May be 0 if tax is order-level.
    /// </summary>
    public decimal Tax { get; private set; }

    /// <summary>
    /// Seller name for this item.
    /// </summary>
    public string? Seller { get; private set; }

    /// <summary>
    /// Amazon's category for this item (from invoice).
    /// </summary>
    public string? AmazonCategory { get; private set; }

    /// <summary>
    /// Assigned category for this item.
    /// </summary>
    public CategoryId? CategoryId { get; private set; }

    /// <summary>
    /// Whether the category was auto-assigned by AI.
    /// </summary>
    public bool CategoryAutoAssigned { get; private set; }

    /// <summary>
    /// The line total (same as ItemTotal for clarity).
    /// </summary>
    public decimal LineTotal => ItemTotal;

    /// <summary>
    /// Gets a truncated version of the product title for display.
    /// </summary>
    public string TruncatedTitle => ProductTitle.Length <= 50
        ? ProductTitle
        : ProductTitle[..47] + "...";

    // EF Core constructor
    private AmazonOrderItem() : base() { }

    /// <summary>
    /// Only Quantity, the order ID and the title are validated; prices, item total and tax are
    /// stored as given, so a caller may pass an ItemTotal that differs from Quantity times
    /// UnitPrice, and negative amounts are accepted.
    /// </summary>
    private AmazonOrderItem(
        AmazonOrderItemId id,
        AmazonOrderId orderId,
        string productTitle,
        int quantity,
        decimal unitPrice,
        decimal itemTotal,
        decimal tax,
        string? asin = null,
        string? seller = null,
        string? amazonCategory = null)
        : base(id)
    {
        Guard.NotNull(orderId);
        Guard.NotNullOrWhiteSpace(productTitle);
        Guard.Require(quantity > 0, "Quantity must be positive.");

        OrderId = orderId;
        // The title is trimmed after the whitespace check, so a stored title is never empty;
        // TruncatedTitle relies on this and cuts anything over 50 characters to 47 plus "...",
        // giving exactly 50.
        ProductTitle = productTitle.Trim();
        Quantity = quantity;
        UnitPrice = unitPrice;
        ItemTotal = itemTotal;
        Tax = tax;
        // Optional text fields keep null as null and are only trimmed when present, so an
        // all-space value becomes an empty string rather than null.
        ASIN = asin?.Trim();
        Seller = seller?.Trim();
        AmazonCategory = amazonCategory?.Trim();
    }

    /// <summary>
    /// Creates a new AmazonOrderItem.
    /// </summary>
    public static AmazonOrderItem Create(
        AmazonOrderId orderId,
        string productTitle,
        int quantity,
        decimal unitPrice,
        decimal itemTotal,
        decimal tax,
        string? asin = null,
        string? seller = null,
        string? amazonCategory = null)
    {
        // Every call mints a fresh ID, so importing the same order line twice yields two distinct
        // items.
        return new AmazonOrderItem(
            AmazonOrderItemId.New(),
            orderId,
            productTitle,
            quantity,
            unitPrice,
            itemTotal,
            tax,
            asin,
            seller,
            amazonCategory);
    }

    /// <summary>
    /// Assigns a category to this item.
    /// </summary>
    public void SetCategory(CategoryId categoryId, bool autoAssigned = false)
    {
        // Setting a category always overwrites the auto-assigned flag; a manual assignment after
        // an AI one resets it to false unless the caller passes true.
        CategoryId = categoryId;
        CategoryAutoAssigned = autoAssigned;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Clears the category assignment.
    /// </summary>
    public void ClearCategory()
    {
        // Clearing also resets the auto-assigned flag so a later check cannot see a stale AI
        // marker on an item with no category.
        CategoryId = null;
        CategoryAutoAssigned = false;
        UpdateModifiedTimestamp();
    }
}
