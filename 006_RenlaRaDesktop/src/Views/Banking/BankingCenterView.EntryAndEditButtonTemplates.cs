/*
 * Builds, in code rather than markup, two shared Avalonia data templates for the banking view. One
 * shows a list entry as either its label text or a divider line. The other gives each row a
 * transparent edit button. Both templates bind against the item they render.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.ViewModels.Banking;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    /// <summary>
    /// The template ignores its item and namescope arguments and builds new controls on each use,
    /// so bindings resolve against whatever data context the host assigns.
    /// </summary>
    internal static readonly IDataTemplate SeparatedEntryTemplate =
        new FuncDataTemplate<object>((_, _) => BuildSeparatedEntry());

    internal static readonly IDataTemplate EditButtonTemplate =
        new FuncDataTemplate<object>((_, _) => BuildEditButton());

    // Constructor: the constructor built is the one in BankingCenterView.axaml.cs

    // An entry shows its label, or a divider line when it is flagged as a separator.
    private static Control BuildSeparatedEntry()
    {
        var label = new TextBlock { FontSize = 12 };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        // The "!" negates IsSeparator, so the label and the separator never show at the same time.
        label.Bind(Visual.IsVisibleProperty, new Binding("!IsSeparator"));

        // The negative horizontal margins let the divider reach 8 pixels past the panel on each
        // side.
        var separator = new Separator { Margin = new Thickness(-8, 2, -8, 2) };
        separator.Bind(Visual.IsVisibleProperty, new Binding("IsSeparator"));
        separator[!Separator.BackgroundProperty] = new DynamicResourceExtension("BorderDefaultBrush");

        var panel = new Panel();
        panel.Children.Add(label);
        panel.Children.Add(separator);
        return panel;
    }

    private static Control BuildEditButton()
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(6),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The row's data context is the item itself, so the command comes from the nearest
        // ancestor UserControl's DataContext. If that lookup fails, the command is null.
        button.Bind(Button.CommandProperty, new Binding("DataContext.EditTransactionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            FallbackValue = null
        });
        // An empty binding passes the row's own item as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, "Edit transaction details");

        var icon = new SymbolIcon { Symbol = Symbol.Edit, FontSize = 14 };
        icon[!SymbolIcon.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        button.Content = icon;
        return button;
    }
}
