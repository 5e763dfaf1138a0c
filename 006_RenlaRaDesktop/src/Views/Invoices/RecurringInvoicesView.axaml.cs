/*
 * Code-behind for a user control that loads its markup layout when constructed and keeps two
 * static helpers.
 */
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class RecurringInvoicesView : UserControl
{
    /// <summary>
    /// Matches each run from '&lt;' to the next '&gt;', which picks out HTML-style tags.
    /// </summary>
    private static readonly Regex HtmlTagRegex = new(@"<[^>]+>", RegexOptions.Compiled);

    /// <summary>
    /// Each use builds a new StackPanel with 8 units between items.
    /// </summary>
    private static readonly FuncTemplate<Panel?> StackItemsPanelTemplate =
        new(() => new StackPanel { Spacing = 8 });

    public RecurringInvoicesView()
    {
        InitializeComponent();
    }
}
