/*
 * Code-behind for the report gallery: each click handler takes the ReportCategoryViewModel card
 * off the clicked button and passes it to a command on the gallery view model, one to navigate and
 * one to run the report.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Reports.ReportGallery;

public partial class ReportGalleryView : UserControl
{
    public ReportGalleryView()
    {
        InitializeComponent();
    }

    private void OnCardAction(object? sender, RoutedEventArgs _)
    {
        // Does nothing unless the button's Tag holds a card and the view is bound to a
        // ReportGalleryViewModel.
        if (sender is Button { Tag: ReportCategoryViewModel card }
            && DataContext is ReportGalleryViewModel vm)
        {
            vm.NavigateToReportCommand.Execute(card);
        }
    }

    private async void OnRunReportClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { CommandParameter: ReportCategoryViewModel card }
            && DataContext is ReportGalleryViewModel vm)
        {
            await vm.RunReportFromCardCommand.ExecuteAsync(card);
        }
    }
}
