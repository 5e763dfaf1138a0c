using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class GroupedReportRowViewModel : ObservableObject
{
    /// <summary>
    /// Thin wrapper over an export group node; label, level, subtotal and count read through to it,
    /// so they never diverge from the node.
    /// </summary>
    public ExportGroupNode Node { get; }
    public int Level => Node.Level;
    public string Label => Node.Label;
    public decimal Subtotal => Node.Subtotal;
    public int TransactionCount => Node.TransactionCount;

    public IReadOnlyList<GroupedReportRowViewModel> Children { get; }
    public IReadOnlyList<GroupedReportDetailRowViewModel> DetailRows { get; }

    public bool IsLeaf => Children.Count == 0;
    public bool HasChildren => Children.Count > 0;
    /// <summary>True when this group has transaction detail rows.</summary>
    public bool HasDetailRows => DetailRows.Count > 0;

    /// <summary>Indentation for the group header row — level 0 flush left, 24px per nesting level.</summary>
    public double HeaderIndent => Level * 24.0;

    /// <summary>Indentation for transaction detail rows — one step deeper than the group header.</summary>
    public double DetailIndent => Level * 24.0 + 12.0;

    /// <summary>
    /// Groups start expanded, so a freshly built report shows every level until the user collapses
    /// one.
    /// </summary>
    [ObservableProperty] private bool _isExpanded = true;

    /// <summary>
    /// Children and detail rows are taken as given; a leaf needs an empty list rather than null,
    /// because IsLeaf and HasDetailRows read Count.
    /// </summary>
    public GroupedReportRowViewModel(
        ExportGroupNode node,
        IReadOnlyList<GroupedReportRowViewModel> children,
        IReadOnlyList<GroupedReportDetailRowViewModel> detailRows)
    {
        Node       = node;
        Children   = children;
        DetailRows = detailRows;
    }
}
