/*
 * A node in the export grouping tree: either child groups or leaf rows, plus their rolled-up
 * subtotal and count.
 */
namespace RenlaRa.Application.Export.Models;

public class ExportGroupNode
{
    public string Label { get; set; } = string.Empty;
    public int Level { get; set; }
    public List<ExportGroupNode> Children { get; set; } = new();
    public List<ExportRow> Rows { get; set; } = new();
    public decimal Subtotal { get; set; }
    public int TransactionCount { get; set; }
}
