/*
 * Avalonia user control whose constructor only loads the layout defined in its paired AXAML
 * markup.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ReportGalleryView : UserControl
{
    public ReportGalleryView()
    {
        InitializeComponent();
    }
}
