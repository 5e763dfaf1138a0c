/*
 * Builds the controls for a transaction list entry in code rather than in XAML: an explain button,
 * an indicator icon, a read-only description, a description editor and a category button. Data
 * bindings such as Description, HasIndicator and CategoryName resolve against each control's own
 * DataContext, the item being shown. Commands come from the enclosing view's DataContext through
 * ViewModelBinding, with the item passed as the parameter. Colours are looked up as named
 * resources rather than fixed brushes.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    private const Symbol ExplainSymbol = (Symbol)731;
    private const Symbol IndicatorSymbol = (Symbol)1181;
    private const Symbol MissingCategorySymbol = (Symbol)289;

    public TransactionListView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Prefixes the path with "DataContext." and resolves it on the nearest UserControl ancestor,
    /// so a control whose own DataContext is an item can still reach the view's view model. For
    /// example, "EditCategoryCommand" becomes "DataContext.EditCategoryCommand" on that ancestor.
    /// </summary>
    private static Binding ViewModelBinding(string path) => new Binding("DataContext." + path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    private static Control BuildExplainButton()
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        button.Bind(Button.CommandProperty, ViewModelBinding("ExplainTransactionCommand"));
        // A Binding with no path yields the control's own DataContext, so the command receives the
        // transaction item this button belongs to.
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, "What is this transaction?");

        var icon = new SymbolIcon
        {
            Symbol = ExplainSymbol,
            FontSize = 14
        };
        // Binding to the resource observable instead of reading the brush once lets the icon
        // recolour when the resource changes, for example on a theme switch, without rebuilding
        // the control.
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("TextSecondaryBrush"));
        button.Content = icon;

        return button;
    }

    private static Control BuildIndicatorIcon()
    {
        var icon = new SymbolIcon
        {
            Symbol = IndicatorSymbol,
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("AccentPrimaryBrush"));
        // Hidden unless the item's HasIndicator is true; the tooltip text comes from the same
        // item's IndicatorTooltip.
        icon.Bind(Visual.IsVisibleProperty, new Binding("HasIndicator"));
        icon.Bind(ToolTip.TipProperty, new Binding("IndicatorTooltip"));

        return icon;
    }

    private static Control BuildDescriptionCell()
    {
        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8, 0, 8, 0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        text.Bind(TextBlock.TextProperty, new Binding("Description"));
        // Same resource key as the explain icon, so the description and that icon follow one
        // colour.
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("TextSecondaryBrush"));

        return text;
    }

    private static Control BuildDescriptionEditor()
    {
        var editor = new TextBox
        {
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Padding = new Thickness(8, 4, 8, 4),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14
        };
        // TwoWay writes typed text back to the item's Description, which the read-only cell also
        // displays.
        editor.Bind(TextBox.TextProperty, new Binding("Description") { Mode = BindingMode.TwoWay });

        return editor;
    }

    private static Control BuildCategoryButton()
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 2, 4, 2),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Stretch,
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        button.Bind(Button.CommandProperty, ViewModelBinding("EditCategoryCommand"));
        button.Bind(Button.CommandParameterProperty, new Binding());

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        button.Content = panel;

        var icon = new SymbolIcon
        {
            Symbol = MissingCategorySymbol,
            FontSize = 12
        };
        panel.Children.Add(icon);
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("TextTertiaryBrush"));
        // The leading "!" negates HasCategory, so this icon and the name below, bound to
        // HasCategory itself, are never visible together: true shows the name, false shows the
        // icon.
        icon.Bind(Visual.IsVisibleProperty, new Binding("!HasCategory"));

        var name = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        panel.Children.Add(name);
        name.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
        name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("AccentPrimaryBrush"));
        // Repeats the name as a tooltip so a name shortened by ellipsis trimming can still be read
        // in full.
        name.Bind(ToolTip.TipProperty, new Binding("CategoryName"));
        name.Bind(Visual.IsVisibleProperty, new Binding("HasCategory"));

        return button;
    }
}
