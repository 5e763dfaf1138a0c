/*
 * Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.RealEstate;

public partial class PropertyValueSectionView : UserControl
{
    public PropertyValueSectionView()
    {
        // Without this call, the control shows no content.
        InitializeComponent();
    }
}
