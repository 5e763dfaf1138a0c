/*
 * Holds one order line's title, total, quantity, and optional Amazon and selected category for
 * display.
 */
using System;

namespace RenlaRa.Desktop.ViewModels.Amazon;

public class AmazonOrderItemDisplayDto
{
    public string ProductTitle { get; set; } = string.Empty;
    public decimal ItemTotal { get; set; }
    public int Quantity { get; set; }
    public string? AmazonCategory { get; set; }
    public System.Guid? SelectedCategoryId { get; set; }
}
