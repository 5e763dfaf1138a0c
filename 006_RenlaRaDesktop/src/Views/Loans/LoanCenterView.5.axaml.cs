using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using RenlaRa.Api.Client;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Loans;

namespace RenlaRa.Desktop.Views.Loans;

/// <summary>
/// Renders the loan offers populated on the most recent loan
/// assessment. Each row exposes a button that lets the operator open
/// the lender's website in the native browser (lead-taking model, not
/// full application flow).
///
/// The click handler hands the lender's address to the platform default
/// browser through the operating system shell.
/// </summary>
public partial class LoanCenterView : UserControl
{
    public LoanCenterView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void OnOpenLenderSiteClicked(object? sender, RoutedEventArgs e)
    {
        // Only a Button whose CommandParameter is a LenderOffer is handled. Any other sender
        // leaves the click as a no-op.
        if (sender is not Button { CommandParameter: LenderOffer offer })
        {
            return;
        }
        if (offer.ApplyUrl is null)
        {
            return;
        }
        // Only absolute http and https addresses reach the shell, because shell execution would
        // start whatever handler is registered for any other scheme. Anything else ends the click
        // silently.
        if (!Uri.TryCreate(offer.ApplyUrl.ToString(), UriKind.Absolute, out var target)
            || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }

        try
        {
            // UseShellExecute must stay true. Without it, Process.Start would try to run the
            // address as an executable instead of letting the OS open it in the default browser.
            Process.Start(new ProcessStartInfo(target.AbsoluteUri)
            {
                UseShellExecute = true,
            });
        }
        catch
        {
            // Swallow the OS-level launch failure so a missing browser
            // doesn't crash the desktop UI. The click is a no-op in that
            // case — preferable to throwing inside a UI event handler.
        }
    }

    /// <summary>
    /// Builds one row of the item list: a title, a detail line and the
    /// "Open" / "Remove" buttons bound to the list owner's view model.
    /// </summary>
    private static Control BuildItemRow()
    {
        var row = new Border
        {
            Padding = new Thickness(8, 6),
            Margin = new Thickness(0, 4),
            CornerRadius = new CornerRadius(4),
        };
        // Binding to the resource observable, rather than a one-time lookup, keeps the brush in
        // step with theme changes.
        row.Bind(Border.BackgroundProperty, row.GetResourceObservable("BackgroundTertiaryBrush"));

        // The title column takes the remaining width, and the detail and buttons size to their
        // content.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
        };
        row.Child = grid;

        var title = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(title, 0);
        title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        grid.Children.Add(title);

        var detail = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0),
        };
        Grid.SetColumn(detail, 1);
        detail.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        detail.Bind(TextBlock.ForegroundProperty, detail.GetResourceObservable("TextTertiaryBrush"));
        grid.Children.Add(detail);

        var openButton = new Button
        {
            Content = "Open",
            Padding = new Thickness(6, 2),
            FontSize = 11,
            CornerRadius = new CornerRadius(4),
            Background = new ImmutableSolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(1),
        };
        Grid.SetColumn(openButton, 2);
        openButton.Bind(Button.CommandProperty, OwnerCommand(nameof(LoanCenterViewModel.OpenItemCommand)));
        // "." passes the row's own item as the command parameter.
        openButton.Bind(Button.CommandParameterProperty, new Binding("."));
        openButton.Bind(Button.BorderBrushProperty, openButton.GetResourceObservable("BorderDefaultBrush"));
        grid.Children.Add(openButton);

        var removeButton = new Button
        {
            Content = "Remove",
            Padding = new Thickness(6, 2),
            FontSize = 11,
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(4, 0, 0, 0),
            Background = new ImmutableSolidColorBrush(Colors.Transparent),
        };
        Grid.SetColumn(removeButton, 3);
        removeButton.Bind(Button.CommandProperty, OwnerCommand(nameof(LoanCenterViewModel.RemoveItemCommand)));
        removeButton.Bind(Button.CommandParameterProperty, new Binding("."));
        removeButton.Bind(Button.ForegroundProperty, removeButton.GetResourceObservable("SemanticErrorBrush"));
        grid.Children.Add(removeButton);

        return row;
    }

    private static Binding OwnerCommand(string commandName)
    {
        // Each row's DataContext is its item, so commands are taken from the DataContext of the
        // nearest ItemsControl ancestor, the list owner.
        return new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl),
            },
        };
    }
}
