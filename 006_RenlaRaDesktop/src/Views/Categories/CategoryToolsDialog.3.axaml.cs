/*
 * Builds the controls for one view's category list: a horizontal wrap panel that hosts the items,
 * one button per category item, and a right-aligned amount text. Each button binds to its own
 * item's properties for its content, and to the enclosing ItemsControl's DataContext for the
 * assign command and the selected id. Converters for font weight and amount colour are found by
 * resource key when the control is built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Categories
{
    public partial class CategoryToolsDialog : Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_71
        {
            /// <summary>
            /// Looks up the key on the root object if that root is a resource host, and otherwise
            /// on Application.Current. It returns null if there is no host or the key is not found.
            /// A null service provider also falls back to the application.
            /// </summary>
            private static object? FindStaticResource(IServiceProvider serviceProvider, string key)
            {
                var rootProvider = serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
                IResourceHost? host = rootProvider?.RootObject as IResourceHost ?? Application.Current;
                return host?.FindResource(key);
            }

            /// <summary>
            /// Prefixes the path with "DataContext." and resolves it against the nearest
            /// ItemsControl ancestor, so an item binds to the list owner's view model rather than
            /// to itself. For example, "SelectedCategoryId" reads
            /// ItemsControl.DataContext.SelectedCategoryId.
            /// </summary>
            private static Binding RowBinding(string path)
            {
                return new Binding("DataContext." + path)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ItemsControl)
                    }
                };
            }

            public static object Build_2(IServiceProvider serviceProvider)
            {
                var panel = new WrapPanel();
                // At Template priority, a local value or a style trigger on the panel overrides
                // this orientation.
                panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                return panel;
            }

            public static object Build_3(IServiceProvider serviceProvider)
            {
                var button = new Button
                {
                    CornerRadius = new CornerRadius(4d, 4d, 4d, 4d),
                    Padding = new Thickness(8d, 4d, 8d, 4d),
                    Margin = new Thickness(0d, 0d, 6d, 4d),
                    Cursor = new Cursor(StandardCursorType.Hand),
                    BorderThickness = new Thickness(0d, 0d, 0d, 0d)
                };
                // The command comes from the list owner, while the parameter is this item's own
                // CategoryId, so a click passes the clicked category to that command.
                button.Bind(Button.CommandProperty, RowBinding("AssignCategoryCommand"));
                button.Bind(Button.CommandParameterProperty, new Binding("CategoryId"));

                // The converter receives values in the order they are added: the item's CategoryId
                // first, then the owner's SelectedCategoryId.
                var background = new MultiBinding
                {
                    Converter = GuidMatchToBrushMultiConverter.Instance
                };
                background.Bindings.Add(new Binding("CategoryId"));
                background.Bindings.Add(RowBinding("SelectedCategoryId"));
                button.Bind(TemplatedControl.BackgroundProperty, background);

                var content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 4d
                };
                button.Content = content;

                var iconText = new TextBlock();
                content.Children.Add(iconText);
                iconText.Bind(TextBlock.TextProperty, new Binding("Icon"));
                iconText.FontSize = 12d;
                // The icon is hidden whenever Icon is null or empty.
                iconText.Bind(Visual.IsVisibleProperty, new Binding("Icon")
                {
                    Converter = StringConverters.IsNotNullOrEmpty
                });
                iconText.VerticalAlignment = VerticalAlignment.Center;

                var nameText = new TextBlock();
                content.Children.Add(nameText);
                nameText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
                nameText.FontSize = 12d;
                nameText.Bind(TextBlock.FontWeightProperty, new Binding("IsMostUsed")
                {
                    Converter = (IValueConverter?)FindStaticResource(serviceProvider, "BoolToFontWeightConverter")
                });
                // The resource observable keeps the brush in step if the TextInverseBrush resource
                // changes.
                nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("TextInverseBrush"));
                nameText.VerticalAlignment = VerticalAlignment.Center;

                var issuesText = new TextBlock();
                content.Children.Add(issuesText);
                issuesText.FontSize = 11d;
                issuesText.Bind(TextBlock.ForegroundProperty, issuesText.GetResourceObservable("TextInverseBrush"));
                issuesText.Opacity = 0.7;
                issuesText.VerticalAlignment = VerticalAlignment.Center;
                // With IssueCount 12 and IssueCountPercent 4.5, the text reads "12 (4.5%)".
                var issueCountDisplay = new MultiBinding
                {
                    StringFormat = "{0} ({1}%)"
                };
                issueCountDisplay.Bindings.Add(new Binding("IssueCount"));
                issueCountDisplay.Bindings.Add(new Binding("IssueCountPercent"));
                issuesText.Bind(TextBlock.TextProperty, issueCountDisplay);

                return button;
            }

            public static object Build_4(IServiceProvider serviceProvider)
            {
                var amountText = new TextBlock();
                // "C2" formats as currency with two decimals in the current culture, so under
                // en-US, 1234.5 shows as "$1,234.50".
                amountText.Bind(TextBlock.TextProperty, new Binding("TotalAbsAmount")
                {
                    StringFormat = "{0:C2}"
                });
                amountText.Bind(TextBlock.FontFamilyProperty, amountText.GetResourceObservable("JetBrainsMonoFont"));
                amountText.FontWeight = FontWeight.Medium;
                amountText.HorizontalAlignment = HorizontalAlignment.Right;
                amountText.VerticalAlignment = VerticalAlignment.Center;
                amountText.Margin = new Thickness(0d, 0d, 8d, 0d);

                // The multi-converter gets a single value, TotalAbsAmount. A missing resource
                // leaves the converter null, and a resource of another type makes the cast throw.
                var foreground = new MultiBinding
                {
                    Converter = (IMultiValueConverter?)FindStaticResource(serviceProvider, "AmountToColorConverter")
                };
                foreground.Bindings.Add(new Binding("TotalAbsAmount"));
                amountText.Bind(TextBlock.ForegroundProperty, foreground);

                return amountText;
            }
        }
    }
}
