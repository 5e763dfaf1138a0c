using Avalonia;                             // Thickness, Bind
using Avalonia.Controls;                    // UserControl, StackPanel, TextBlock, Button, Border, ToolTip, Image
using Avalonia.Data;                        // Binding, RelativeSource
using Avalonia.Layout;                      // HorizontalAlignment, Orientation
using Avalonia.Media;                       // FontWeight, FontStyle, IBrush
using Avalonia.Media.Imaging;               // Bitmap
using Avalonia.Platform;                    // AssetLoader
using Avalonia.Styling;                     // FontSizeProperty, ForegroundProperty, FontWeightProperty, FontStyleProperty, IStyle
using Avalonia.Themes.Fluent;               // FluentTheme
using Microsoft.Extensions.DependencyInjection;  // GetService
using RenlaRa.Desktop.Services;          // AppPaths.BuildingsDir
using System.Text.RegularExpressions;       // Regex for bracket-aware tag splitting
using RenlaRa.Desktop.ViewModels.Banking; // BankAccountRowViewModel, BankTransactionRowViewModel
using System.Collections.Specialized;       // NotifyCollectionChangedEventHandler
using System.Runtime.InteropServices;       // StructLayout, LayoutKind
using FluentIcons.Common;                   // Symbol enum
using Symbol = FluentIcons.Common.Symbol;   // Alias — SymbolIcon is already a declared type in this namespace

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    /// <summary>
    /// Enum for the two-column categorisation layout.
    /// A=Balance Sheet Items (debits first), B=Income Expenses (expenses first)
    /// </summary>
    private enum AccountingFormat
    {
        A,  // Balance Sheet Items - debits first (customary)
        B   // Income Expenses - expenses first (customary)
    }

    /// <summary>
    /// Cell content for a transaction row: shows the row's tags (or an "Add..." prompt)
    /// and opens tag editing through the view model's command.
    /// </summary>
    private static Button CreateEditTagsButton()
    {
        // A transparent background keeps the button looking like plain cell text while the whole
        // cell stays clickable.
        var button = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(4, 2, 4, 2),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        // The button sits inside a row whose DataContext is the row item, so the command is found
        // on the enclosing UserControl's DataContext; until that ancestor is found the binding
        // yields null and the button stays without a command.
        button.Bind(Button.CommandProperty, new Binding("DataContext.EditTagsCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            FallbackValue = null
        });
        // An empty Binding passes the row's own DataContext, so the command learns which
        // transaction to edit.
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, "Edit Tags");

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        button.Content = panel;

        var icon = new FluentIcons.Avalonia.Fluent.SymbolIcon
        {
            Symbol = Symbol.Tag,
            FontSize = 11
        };
        // Brushes come from resource observables rather than fixed colours so the icon and text
        // follow theme changes while the row is displayed.
        icon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, icon.GetResourceObservable("TextSecondaryBrush"));
        panel.Children.Add(icon);

        // MaxWidth with CharacterEllipsis keeps a long tag list from widening the column; the text
        // is cut and ends in an ellipsis past 70 units.
        var tagsText = new TextBlock
        {
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 70
        };
        tagsText.Bind(TextBlock.TextProperty, new Binding("TagsText"));
        tagsText.Bind(TextBlock.ForegroundProperty, tagsText.GetResourceObservable("TextSecondaryBrush"));
        tagsText.Bind(Visual.IsVisibleProperty, new Binding("HasTags"));
        panel.Children.Add(tagsText);

        var addText = new TextBlock
        {
            Text = "Add...",
            FontSize = 11,
            FontStyle = FontStyle.Italic
        };
        addText.Bind(TextBlock.ForegroundProperty, addText.GetResourceObservable("TextTertiaryBrush"));
        // The two text blocks are bound to HasTags and its negation, so exactly one of the tag
        // list and the "Add..." prompt is shown at a time.
        addText.Bind(Visual.IsVisibleProperty, new Binding("!HasTags"));
        panel.Children.Add(addText);

        return button;
    }
}
