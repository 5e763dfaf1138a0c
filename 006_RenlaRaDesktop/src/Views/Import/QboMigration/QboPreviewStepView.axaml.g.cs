using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboPreviewStepView : UserControl
{
    private partial class ValidationItemTemplates
    {
        public static object BuildErrorRow(IServiceProvider serviceProvider)
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(0, 4, 0, 4),
            };
            row.Bind(Visual.IsVisibleProperty, new Binding("IsError"));

            var icon = new SymbolIcon();
            row.Children.Add(icon);
            icon.Symbol = Symbol.ErrorCircle;
            icon.FontSize = 14;
            icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));

            var message = new TextBlock();
            row.Children.Add(message);
            message.Bind(TextBlock.TextProperty, new Binding("Message"));
            message.FontSize = 13;
            message.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

            return row;
        }

        public static object BuildWarningRow(IServiceProvider serviceProvider)
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(0, 4, 0, 4),
            };
            row.Bind(Visual.IsVisibleProperty, new Binding("IsWarning"));

            var icon = new SymbolIcon();
            row.Children.Add(icon);
            icon.Symbol = Symbol.Warning;
            icon.FontSize = 14;
            icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticWarningBrush"));

            var message = new TextBlock();
            row.Children.Add(message);
            message.Bind(TextBlock.TextProperty, new Binding("Message"));
            message.FontSize = 13;
            message.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

            return row;
        }
    }
}
