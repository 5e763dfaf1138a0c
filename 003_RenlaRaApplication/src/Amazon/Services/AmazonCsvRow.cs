using CsvHelper.Configuration.Attributes;

namespace RenlaRa.Application.Amazon.Services;

/// <summary>
/// CSV row structure for Amazon Business Reports detailed transaction export.
/// Column order from Amazon: Order ID, Order Date, Payment Date, Order Subtotal, Order Shipping & Handling,
/// Order Promotion, Order Tax, Order Net Total, Payment Instrument Type, Payment Identifier, Payment Amount,
/// Payment Reference ID, Title, Purchase PPU, ASIN/ISBN, Item Subtotal, Item Net Total, Shipment Item Subtotal,
/// Item Tax, Item Shipping & Handling, Item Promotion, Quantity, Total Charged, Total Owed, Shipment Item ID,
/// Transaction Type, Transaction Status, Currency, Location, Condition, Seller Name, Account User,
/// Amazon-Internal Product Category, Account User Email, Buyer Cost Center, Buyer PO #, Buyer Region,
/// Order Approval, Order Placement Channel, Order Type, Review Status, Refund Completion Date,
/// Refund Reason Code, Refund Status, Buyer Account Id, Account Group
///
/// NOTE: We use [Name] attributes instead of [Index] because header names are matched,
/// not positions. This allows us to skip unwanted columns by not mapping them.
/// </summary>
public class AmazonCsvRow
{
    // ════════════════════════════════════════════════════════════════════════
    // Order Level Fields (applied to all items in the order)
    // ════════════════════════════════════════════════════════════════════════

    [Name("Order ID", "order id", "OrderId", "Order Id")]
    public string OrderId { get; set; } = null!;

    [Name("Order Date", "order date", "OrderDate", "Order date")]
    public string? OrderDateStr { get; set; }

    [Name("Payment Date", "payment date", "PaymentDate", "Ship Date", "ship date", "ShipDate")]
    public string? ShipDateStr { get; set; }

    [Name("Order Subtotal", "order subtotal", "OrderSubtotal")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal OrderSubtotal { get; set; }

    [Name("Order Shipping & Handling", "order shipping & handling", "Order Shipping", "Shipping Charge", "shipping charge")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal ShippingCharge { get; set; }

    [Name("Order Promotion", "order promotion", "OrderPromotion")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal OrderPromotion { get; set; }

    [Name("Order Tax", "order tax", "OrderTax")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal OrderTax { get; set; }

    [Name("Order Net Total", "order net total", "OrderNetTotal", "Total", "total", "Grand Total", "grand total", "Order Total", "order total", "Total Charged", "total charged")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal Total { get; set; }

    [Name("Payment Instrument Type", "payment instrument type", "PaymentInstrumentType", "Payment Method", "payment method")]
    [Optional]
    public string? PaymentMethod { get; set; }

    [Name("Payment Identifier", "payment identifier", "PaymentIdentifier", "Card Last 4")]
    [Optional]
    public string? PaymentIdentifier { get; set; }

    [Name("Payment Amount", "payment amount", "PaymentAmount")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal PaymentAmount { get; set; }

    [Name("Payment Reference ID", "payment reference id", "PaymentReferenceID", "Charge Identifier", "charge identifier", "ChargeIdentifier", "Charge ID", "charge id")]
    [Optional]
    public string? ChargeIdentifier { get; set; }

    // ════════════════════════════════════════════════════════════════════════
    // Item Level Fields (one row per product/item)
    // ════════════════════════════════════════════════════════════════════════

    [Name("Title", "title", "Product Title", "product title", "ProductTitle")]
    public string? ProductTitle { get; set; }

    [Name("Item Subtotal", "item subtotal", "ItemSubtotal", "Purchase PPU", "purchase ppu")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal UnitPrice { get; set; }

    [Name("Item Net Total", "item net total", "ItemNetTotal", "Item Total", "item total", "Shipment Item Subtotal", "shipment item subtotal", "Total Owed", "total owed", "Item Amount", "item amount", "Total Amount", "total amount")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal ItemTotal { get; set; }

    [Name("Item Tax", "item tax", "ItemTax", "Tax", "tax")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal Tax { get; set; }

    [Name("Item Shipping & Handling", "item shipping & handling", "ItemShipping")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal ItemShipping { get; set; }

    [Name("Item Promotion", "item promotion", "ItemPromotion")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal ItemPromotion { get; set; }

    // ════════════════════════════════════════════════════════════════════════
    // Item Attributes
    // ════════════════════════════════════════════════════════════════════════

    [Name("ASIN", "asin", "ASIN/ISBN", "asin/isbn")]
    [Optional]
    public string? ASIN { get; set; }

    // ════════════════════════════════════════════════════════════════════════
    // Optional Metadata
    // ════════════════════════════════════════════════════════════════════════

    [Name("Seller Name", "seller name", "SellerName", "Seller", "seller")]
    [Optional]
    public string? Seller { get; set; }

    [Name("Account User", "account user", "AccountUser", "Ship To", "ship to", "Recipient")]
    [Optional]
    public string? ShipTo { get; set; }

    [Name("Account User Email", "account user email", "AccountUserEmail")]
    [Optional]
    public string? AccountUserEmail { get; set; }

    [Name("Amazon-Internal Product Category", "amazon-internal product category", "Category", "category")]
    [Optional]
    public string? Category { get; set; }

    [Name("Cost Center", "cost center", "CostCenter")]
    [Optional]
    public string? CostCenter { get; set; }

    [Name("PO Number", "po number", "PONumber", "Purchase Order #", "purchase order", "PO", "PO #")]
    [Optional]
    public string? PurchaseOrderNumber { get; set; }

    [Name("Account Group", "account group", "AccountGroup", "Business Account Name", "business account name")]
    [Optional]
    public string? BusinessAccountName { get; set; }

    [Name("GL Code", "gl code", "GLCode")]
    [Optional]
    public string? GLCode { get; set; }

    [Name("Department", "department")]
    [Optional]
    public string? Department { get; set; }

    [Name("Project Code", "project code", "ProjectCode")]
    [Optional]
    public string? ProjectCode { get; set; }

    [Name("Location", "location")]
    [Optional]
    public string? Location { get; set; }

    [Name("Brand", "brand")]
    [Optional]
    public string? Brand { get; set; }

    [Name("Manufacturer", "manufacturer")]
    [Optional]
    public string? Manufacturer { get; set; }

    [Name("Product Condition", "product condition", "ProductCondition")]
    [Optional]
    public string? ProductCondition { get; set; }

    [Name("Order Status", "order status", "Status", "status")]
    [Optional]
    public string? Status { get; set; } = "Unknown";

    [Name("Item Quantity", "item quantity", "ItemQuantity", "Quantity", "quantity", "Order Quantity", "order quantity")]
    [TypeConverter(typeof(SafeIntConverter))]
    public int Quantity { get; set; } = 1;
}
