namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;

/// <summary>
/// Entity representing a line item on an Amazon invoice.
/// </summary>
public class AmazonInvoiceItem : Entity<AmazonInvoiceItemId>
{
    /// <summary>
    /// Reference to the parent invoice.
    /// </summary>
    public AmazonInvoiceId InvoiceId { get; private set; } = null!;

    /// <summary>
    /// Item description.
    /// </summary>
    public string Description { get; private set; } = null!;

    /// <summary>
    /// Amazon Standard Identification Number (optional).
    /// </summary>
    public string? ASIN { get; private set; }

    /// <summary>
    /// Quantity ordered.
    /// </summary>
    public int Quantity { get; private set; }

    /// <summary>
    /// Unit price.
    /// </summary>
    public decimal UnitPrice { get; private set; }

    /// <summary>
    /// Total price for this line item.
    /// </summary>
    public decimal TotalPrice { get; private set; }

    /// <summary>
    /// Seller name if available.
    /// </summary>
    public string? SellerName { get; private set; }

    /// <summary>
    /// Suggested budget category ID.
    /// </summary>
    public Transactions.CategoryId? SuggestedCategoryId { get; private set; }

    // Private constructor for EF Core
    private AmazonInvoiceItem() : base() { }

    private AmazonInvoiceItem(
        AmazonInvoiceItemId id,
        AmazonInvoiceId invoiceId,
        string description,
        int quantity,
        decimal unitPrice,
        decimal totalPrice,
        string? asin = null,
        string? sellerName = null,
        Transactions.CategoryId? suggestedCategoryId = null)
        : base(id)
    {
        Guard.NotNull(invoiceId, nameof(invoiceId));
        Guard.NotNullOrWhiteSpace(description, nameof(description));
        // Quantity must be at least 1; prices are not checked, so zero or negative prices and a
        // total not equal to quantity times unit price are accepted.
        Guard.Require(quantity > 0, "Quantity must be positive.");

        // Description is trimmed after the blank check, so stored text never has surrounding
        // spaces.
        InvoiceId = invoiceId;
        Description = description.Trim();
        Quantity = quantity;
        UnitPrice = unitPrice;
        TotalPrice = totalPrice;
        ASIN = asin?.Trim();
        SellerName = sellerName?.Trim();
        SuggestedCategoryId = suggestedCategoryId;
    }

    /// <summary>
    /// Creates a new invoice item.
    /// </summary>
    public static AmazonInvoiceItem Create(
        AmazonInvoiceId invoiceId,
        string description,
        int quantity,
        decimal unitPrice,
        decimal totalPrice,
        string? asin = null,
        string? sellerName = null,
        Transactions.CategoryId? suggestedCategoryId = null)
    {
        return new AmazonInvoiceItem(
            AmazonInvoiceItemId.New(),
            invoiceId,
            description,
            quantity,
            unitPrice,
            totalPrice,
            asin,
            sellerName,
            suggestedCategoryId);
    }

    /// <summary>
    /// Sets the suggested category for this item.
    /// </summary>
    public void SetSuggestedCategory(Transactions.CategoryId categoryId)
    {
        // The category can be replaced at any time, with no check on its current value.
        SuggestedCategoryId = categoryId;
        UpdateModifiedTimestamp();
    }
}
