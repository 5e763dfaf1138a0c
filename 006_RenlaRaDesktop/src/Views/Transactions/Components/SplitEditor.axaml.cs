using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions.Components;

/// <summary>
/// Split transaction editor - allows adding/editing/deleting splits with Ask AI support.
/// </summary>
public partial class SplitEditor : UserControl
{
    public SplitEditor()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handles the autocomplete list closing on a pick to show the full path in the text box.
    /// </summary>
    private void CategoryAutoComplete_DropDownClosed(object? sender, EventArgs e)
    {
        // Read once the box has settled: the arrow keys move the selection while the list is open,
        // and a list closed by typing leaves no selection, so the text stays unchanged.
        if (sender is AutoCompleteBox autoCompleteBox)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (autoCompleteBox.SelectedItem is CategorySummaryDto category)
                {
                    // An empty FullPath keeps the Name text.
                    if (!string.IsNullOrEmpty(category.FullPath))
                    {
                        // ValueMemberBinding matches on Name, so the box would otherwise show only the
                        // leaf name; the full path replaces it after selection.
                        autoCompleteBox.Text = category.FullPath;
                    }
                }
            });
        }
    }
}
