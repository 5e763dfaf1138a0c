/*
 * Avalonia user control whose content is defined entirely by its paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class AISuggestionCard : UserControl
{
    public AISuggestionCard()
    {
        // Loads the markup's controls; named children exist only after this runs.
        InitializeComponent();
    }
}
