/*
 * Builds the services view's section layout in code: an outer stack spaced 24 apart, and per
 * section a bound title above an item list whose entries are built by CreateServiceItem.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Services;

namespace RenlaRa.Desktop.Views.Services;

public partial class ServicesView : UserControl
{
    private static Control CreateServiceEditorDialog()
    {
        return new ServiceEditorDialog();
    }

    private static Panel CreateSectionsPanel()
    {
        return new StackPanel { Spacing = 24 };
    }

    private static Control CreateServiceSection()
    {
        var panel = new StackPanel { Spacing = 8 };

        var header = new TextBlock();
        panel.Children.Add(header);
        // Title and, below, Services are resolved against whatever DataContext the section
        // receives from its parent items host.
        header.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.FontSize = 14;
        header.FontWeight = FontWeight.SemiBold;
        // A dynamic resource lookup, so the header colour follows later changes to the brush
        // resource.
        header.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        header.Margin = new Thickness(0, 0, 0, 4);

        var services = new ItemsControl();
        panel.Children.Add(services);
        services.Bind(ItemsControl.ItemsSourceProperty, new Binding("Services"));
        services.ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8 });
        // The template is typed to ServiceItemViewModel, so only items of that type match it.
        services.ItemTemplate = new FuncDataTemplate<ServiceItemViewModel>((item, _) => CreateServiceItem(item));

        return panel;
    }
}
