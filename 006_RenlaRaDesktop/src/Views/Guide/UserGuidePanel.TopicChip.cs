/*
 * Builds, in code, a clickable chip for one guide topic whose icon and title bind to the topic
 * item's Icon and Title. Clicking it runs SelectTopicCommand from the nearest enclosing
 * UserControl's DataContext, passing the item's Key. Colors come from theme resources.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Guide
{
    public partial class UserGuidePanel : UserControl
    {
        private static Button BuildTopicChip()
        {
            var button = new Button();
            button.Classes.Add("topic-chip");
            // The chip's own DataContext is the topic item, so the command is resolved through the
            // enclosing UserControl's DataContext instead.
            button.Bind(Button.CommandProperty, new Binding("DataContext.SelectTopicCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            button.Bind(Button.CommandParameterProperty, new Binding("Key"));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6.0
            };
            button.Content = content;

            var icon = new SymbolIcon();
            content.Children.Add(icon);
            icon.Bind(SymbolIcon.SymbolProperty, new Binding("Icon"));
            icon.FontSize = 12.0;
            // Binding to the resource observable lets the brush follow later resource changes,
            // such as a theme switch, instead of being fixed once.
            icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("TextSecondaryBrush"));

            var title = new TextBlock();
            content.Children.Add(title);
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.FontSize = 12.0;
            title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));

            return button;
        }
    }
}
