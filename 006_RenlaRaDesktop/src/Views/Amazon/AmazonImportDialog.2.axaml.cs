/*
 * Builds a user control that stores two converter instances in its own resources and then loads
 * its markup. It also exposes an empty observable collection of mapping items.
 */
using System.Collections.ObjectModel;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Amazon;

public partial class AmazonImportDialog : UserControl
{
    public ObservableCollection<object>? MappingItems { get; } = new();

    public AmazonImportDialog()
    {
        // Runs before the markup loads so that resource lookups made during loading can find these
        // keys.
        AddValidationConverters();
        AvaloniaXamlLoader.Load(this);
    }

    private void AddValidationConverters()
    {
        Resources["BoolToValidationIconConverter"] = new BoolToValidationIconConverter();
        Resources["BoolToValidationBrushConverter"] = new BoolToValidationBrushConverter();
    }
}
