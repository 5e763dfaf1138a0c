/*
 * Defines the guide's item templates in code rather than markup: a table-of-contents button, a
 * bullet row, a numbered step row, a tip callout and a wrap layout for items. Each template is a
 * static field created once, but its factory builds a fresh control tree every time an item is
 * realized. Text and icons bind to the item's own properties, while colours come from dynamic
 * theme resources so they follow theme changes. Sizes and shapes are left to the style classes the
 * factories attach.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using RenlaRa.Desktop.ViewModels.Guide;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;
using Symbol = FluentIcons.Common.Symbol;

namespace RenlaRa.Desktop.Views.Guide;

public partial class UserGuidePanel : UserControl
{
    /// <summary>
    /// Shows the entry's Icon and Title side by side inside a button styled by the "toc-item"
    /// class.
    /// </summary>
    private static readonly FuncDataTemplate<object> TocItemTemplate = new((_, _) =>
    {
        var icon = new SymbolIcon { FontSize = 16 };
        icon.Bind(SymbolIcon.SymbolProperty, new Binding("Icon"));
        icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));

        var title = new TextBlock();
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        content.Children.Add(icon);
        content.Children.Add(title);

        var button = new Button { Content = content };
        button.Classes.Add("toc-item");
        // The button's DataContext is the entry itself, so the command is looked up on the nearest
        // ancestor UserControl's DataContext. That is this panel unless another UserControl sits
        // in between.
        button.Bind(Button.CommandProperty, new Binding("DataContext.NavigateToSectionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // The entry's Id is passed as the command parameter, which tells the shared command which
        // section was chosen.
        button.Bind(Button.CommandParameterProperty, new Binding("Id"));
        return button;
    });

    private static readonly FuncDataTemplate<object> BulletItemTemplate = new((_, _) =>
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 4, 0, 4)
        };

        // The border gets no size, colour or content here, so the "bullet" style class alone
        // decides whether a dot is visible.
        var bullet = new Border();
        bullet.Classes.Add("bullet");
        panel.Children.Add(bullet);

        var text = new TextBlock
        {
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap
        };
        // A binding with no path binds to the item itself, so bullet items are plain values that
        // are shown as their text.
        text.Bind(TextBlock.TextProperty, new Binding());
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        panel.Children.Add(text);

        return panel;
    });

    private static readonly FuncDataTemplate<object> StepItemTemplate = new((_, _) =>
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 4, 0, 4)
        };

        var number = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        number.Bind(TextBlock.TextProperty, new Binding("Number"));
        number.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextOnAccentBrush"));

        // Badge size and background come from the "step-number" class; the number is centred
        // inside it so one or two digits stay in the middle.
        var badge = new Border { Child = number };
        badge.Classes.Add("step-number");
        panel.Children.Add(badge);

        var text = new TextBlock
        {
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        panel.Children.Add(text);

        return panel;
    });

    private static readonly FuncDataTemplate<object> ProTipTemplate = new((_, _) =>
    {
        // The lightbulb is fixed and top-aligned with a 2-pixel offset, so it lines up with the
        // first line when the tip wraps.
        var icon = new SymbolIcon
        {
            Symbol = Symbol.Lightbulb,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 0, 0)
        };
        icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticWarningBrush"));

        var text = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        // As with bullets, each tip item is bound directly as its own text.
        text.Bind(TextBlock.TextProperty, new Binding());
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        content.Children.Add(icon);
        content.Children.Add(text);

        var border = new Border { Child = content };
        border.Classes.Add("pro-tip");
        return border;
    });

    /// <summary>
    /// The factory returns a new WrapPanel on each call, so every items control using this template
    /// gets its own panel instance.
    /// </summary>
    private static readonly FuncTemplate<Panel?> WrapItemsPanelTemplate = new(() => new WrapPanel());
}
