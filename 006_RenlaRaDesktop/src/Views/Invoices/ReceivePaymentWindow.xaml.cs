/*
 * Builds a small item view in code: a two-column header holding a trimmed title and a
 * right-aligned amount, above a smaller secondary line that joins two bound values with a dash.
 * Each text is bound through CreateBinding, which wraps a property from the helper in a one-step
 * path. Fonts and brushes come from application resources. Build_11 needs the service provider for
 * the static font lookup and returns the root panel.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CompiledAvaloniaXaml;

namespace RenlaRa.Desktop.Views.Invoices
{
    public partial class ReceivePaymentWindow : Window
    {
        private partial class XamlClosure_138
        {
            public static object Build_11(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel
                {
                    Spacing = 2.0,
                    HorizontalAlignment = HorizontalAlignment.Left
                };

                // "*,Auto" sizes the amount column to its content and gives the rest to the title,
                // which ellipsizes when space runs short.
                var header = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                panel.Children.Add(header);

                var title = new TextBlock
                {
                    FontSize = 12.0,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetColumn(title, 0);
                title.Bind(TextBlock.TextProperty, CreateBinding(XamlIlHelpers.awrm()));
                header.Children.Add(title);

                var amount = new TextBlock
                {
                    FontSize = 12.0,
                    FontWeight = FontWeight.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(8.0, 0.0, 0.0, 0.0)
                };
                Grid.SetColumn(amount, 1);
                amount.Bind(TextBlock.TextProperty, CreateBinding(XamlIlHelpers.awro()));
                // A static resource can come back as a binding or as a plain FontFamily, so both
                // cases are handled; any other result leaves the default font.
                var font = new StaticResourceExtension("MonospaceFont").ProvideValue(serviceProvider);
                if (font is IBinding fontBinding)
                {
                    amount.Bind(TextBlock.FontFamilyProperty, fontBinding);
                }
                else if (font is FontFamily fontFamily)
                {
                    amount.FontFamily = fontFamily;
                }
                // Dynamic resources are used for the brushes, so the colour updates if the
                // resource is later replaced.
                amount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("MoneyPositiveBrush"));
                header.Children.Add(amount);

                var details = new TextBlock
                {
                    FontSize = 10.0
                };
                details.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

                var firstRun = new Run();
                firstRun.Bind(Run.TextProperty, CreateBinding(XamlIlHelpers.awrq()));
                details.Inlines.Add(firstRun);
                // The plain-string inlines plus the " - " run put two spaces on each side of the
                // dash, so values "A" and "B" render as "A  -  B".
                details.Inlines.Add(" ");
                details.Inlines.Add(new Run { Text = " - " });
                details.Inlines.Add(" ");

                var secondRun = new Run();
                secondRun.Bind(Run.TextProperty, CreateBinding(XamlIlHelpers.awrs()));
                details.Inlines.Add(secondRun);

                panel.Children.Add(details);

                return panel;
            }

            /// <summary>
            /// Uses a property-change accessor, so the target refreshes whenever the source raises
            /// PropertyChanged for that property.
            /// </summary>
            private static IBinding CreateBinding(IPropertyInfo property)
            {
                return new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build());
            }
        }
    }
}
