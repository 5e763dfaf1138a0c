using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Tree category picker: parent/child categories shown as rows indented by level.
/// </summary>
public partial class CategoryTreeView : UserControl
{
    /// <summary>
    /// The layout comes from the XAML; it binds to a CategoryPickerModel.
    /// </summary>
    public CategoryTreeView()
    {
        // Must run before anything touches XAML-defined content or handlers.
        AvaloniaXamlLoader.Load(this);
    }
}
