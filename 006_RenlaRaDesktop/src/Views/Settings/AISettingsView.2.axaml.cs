/*
 * Registers the value converters and two item templates in this view's resource dictionary under
 * string keys, then loads the view's markup. The constructor fills Resources before calling
 * InitializeComponent, so every entry is present by the time the component initializes. The
 * provider template builds a row with a sort icon, a numbered priority, the name and description,
 * and a status badge. Its status converters are read from the same Resources by key whenever a row
 * is built. The model template is a lighter row with only the name and description.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Infrastructure.AI;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using FluentSymbol = FluentIcons.Common.Symbol;
using FluentSymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Settings;

public partial class AISettingsView : UserControl
{
    public AISettingsView()
    {
        // Resources are added first so that anything resolved during InitializeComponent can find
        // these keys.
        AddResources();
        InitializeComponent();
    }

    private void AddResources()
    {
        Resources["OllamaStatusToStringConverter"] = new OllamaStatusToStringConverter();
        Resources["OllamaStatusToColorConverter"] = new OllamaStatusToColorConverter();
        Resources["OllamaStatusToIconConverter"] = new OllamaStatusToIconConverter();
        Resources["ClaudeStatusToStringConverter"] = new ClaudeStatusToStringConverter();
        Resources["ClaudeStatusToColorConverter"] = new ClaudeStatusToColorConverter();
        Resources["ClaudeStatusToIconConverter"] = new ClaudeStatusToIconConverter();
        Resources["AIProviderStatusConverter"] = new AIProviderStatusConverter();
        Resources["AIProviderStatusToColorConverter"] = new AIProviderStatusToColorConverter();
        Resources["AIProviderItemTemplate"] = CreateProviderItemTemplate();
        Resources["AIModelItemTemplate"] = CreateModelItemTemplate();
    }

    /// <summary>
    /// Instance method because the row builder reads converters from this view's Resources.
    /// </summary>
    private FuncDataTemplate<object> CreateProviderItemTemplate()
    {
        // Both lambda parameters are ignored. Each control binds by property name against the
        // item's data context, so rows work for any item exposing Priority, Name, Description and
        // Status.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 4, 0, 4)
            };
            // A dynamic resource stays tied to the brush key, so the row picks up theme changes
            // without being rebuilt.
            border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush"));

            // The auto-sized outer columns hold the priority and the badge, and the star column
            // gives the remaining width to the text.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            border.Child = grid;

            var orderPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            Grid.SetColumn(orderPanel, 0);
            grid.Children.Add(orderPanel);

            var icon = new FluentSymbolIcon { Symbol = FluentSymbol.ArrowSort, FontSize = 16 };
            icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            orderPanel.Children.Add(icon);

            var priorityText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            // StringFormat "{0}." turns a priority of 3 into the text "3.".
            priorityText.Bind(TextBlock.TextProperty, new Binding("Priority") { StringFormat = "{0}." });
            orderPanel.Children.Add(priorityText);

            var infoPanel = new StackPanel
            {
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(infoPanel, 1);
            grid.Children.Add(infoPanel);

            var nameText = new TextBlock { FontWeight = FontWeight.Medium };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            infoPanel.Children.Add(nameText);

            var descriptionText = new TextBlock { FontSize = 12 };
            descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
            descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            infoPanel.Children.Add(descriptionText);

            var statusBadge = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 4, 8, 4)
            };
            Grid.SetColumn(statusBadge, 2);
            // The converter is looked up each time a row is built, not when the template is
            // created. It therefore relies on the key registered in AddResources still being
            // present then.
            statusBadge.Bind(Border.BackgroundProperty, new Binding("Status")
            {
                Converter = (IValueConverter?)Resources["AIProviderStatusToColorConverter"]
            });
            grid.Children.Add(statusBadge);

            var statusText = new TextBlock { FontSize = 12, FontWeight = FontWeight.Medium };
            statusText.Bind(TextBlock.TextProperty, new Binding("Status")
            {
                Converter = (IValueConverter?)Resources["AIProviderStatusConverter"]
            });
            // The badge text uses the inverse text brush because it sits on the status-coloured
            // badge background rather than the row surface.
            statusText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextInverseBrush"));
            statusBadge.Child = statusText;

            return border;
        });
    }

    /// <summary>
    /// Static because, unlike the provider template, it needs no converters from the instance's
    /// Resources.
    /// </summary>
    private static FuncDataTemplate<object> CreateModelItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

            var nameText = new TextBlock { FontWeight = FontWeight.Medium };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            panel.Children.Add(nameText);

            // The smaller font and secondary brush set the description apart from the name shown
            // beside it in the same horizontal panel.
            var detailText = new TextBlock { FontSize = 11 };
            detailText.Bind(TextBlock.TextProperty, new Binding("Description"));
            detailText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            panel.Children.Add(detailText);

            return panel;
        });
    }
}
