namespace RenlaRa.Desktop.Views.Welcome {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Data;
    using global::Avalonia.Data.Converters;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Media;
    using RenlaRa.Desktop.ViewModels.Welcome;
    
    
    partial class NewFileWizard : global::Avalonia.Controls.UserControl {
        private static Panel BuildCurrencyItemsPanel() {
            var panel = new UniformGrid();
            panel.SetValue(UniformGrid.ColumnsProperty, 2, BindingPriority.Template);
            return panel;
        }

        private static Control BuildCurrencyItem() {
            var radioButton = new RadioButton {
                GroupName = "Currency",
                Margin = new Thickness(0, 4, 0, 4)
            };
            radioButton.Bind(Button.CommandProperty, new Binding("DataContext.SelectCurrencyCommand") {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                FallbackValue = null
            });
            radioButton.Bind(Button.CommandParameterProperty, new Binding());

            var isChecked = new MultiBinding {
                Converter = (IMultiValueConverter)CurrencyMultiSelectedConverter.Instance
            };
            isChecked.Bindings.Add(new Binding("DataContext.SelectedCurrency") {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            isChecked.Bindings.Add(new Binding());
            radioButton.Bind(ToggleButton.IsCheckedProperty, isChecked);

            var text = new TextBlock {
                FontSize = 14
            };
            text.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            radioButton.Content = text;

            return radioButton;
        }

        private static Control BuildCategoryGroup() {
            var stackPanel = new StackPanel {
                Margin = new Thickness(0, 0, 0, 12)
            };

            var header = new Border {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 4, 8, 4),
                Margin = new Thickness(0, 0, 0, 4)
            };
            header.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceVariantBrush"));

            var headerText = new TextBlock {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold
            };
            headerText.Bind(TextBlock.TextProperty, new Binding("GroupName"));
            headerText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            header.Child = headerText;
            stackPanel.Children.Add(header);

            var items = new ItemsControl {
                ItemsPanel = new FuncTemplate<Panel?>(BuildCategoryItemsPanel),
                ItemTemplate = new FuncDataTemplate<CategorySelectionItem>((item, scope) => BuildCategoryItem())
            };
            items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Categories"));
            stackPanel.Children.Add(items);

            return stackPanel;
        }

        private static Panel BuildCategoryItemsPanel() {
            var panel = new UniformGrid();
            panel.SetValue(UniformGrid.ColumnsProperty, 3, BindingPriority.Template);
            return panel;
        }

        private static Control BuildCategoryItem() {
            var checkBox = new CheckBox();
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
            checkBox.Margin = new Thickness(4, 2, 4, 2);
            checkBox.Bind(ToolTip.TipProperty, new Binding("Description"));

            var text = new TextBlock {
                FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 150
            };
            text.Bind(TextBlock.TextProperty, new Binding("Name"));
            text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            checkBox.Content = text;

            return checkBox;
        }
    }
}
