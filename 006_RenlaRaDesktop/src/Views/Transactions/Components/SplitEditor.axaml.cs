using Avalonia.Controls;
using Avalonia.Interactivity;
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
    /// Handles selection from autocomplete to show the full path in the text box.
    /// </summary>
    private void CategoryAutoComplete_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // A cleared selection arrives with no AddedItems and leaves the text unchanged.
        if (sender is AutoCompleteBox autoCompleteBox && e.AddedItems.Count > 0)
        {
            if (e.AddedItems[0] is CategorySummaryDto category)
            {
                // An empty FullPath keeps the Name text.
                if (!string.IsNullOrEmpty(category.FullPath))
                {
                    // ValueMemberBinding matches on Name, so the box would otherwise show only the
                    // leaf name; the full path replaces it after selection.
                    autoCompleteBox.Text = category.FullPath;
                }
            }
        }
    }
}
