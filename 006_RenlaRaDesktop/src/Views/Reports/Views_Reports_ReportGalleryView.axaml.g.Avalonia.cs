/*
 * Builds one report card for a report gallery: a clickable button whose grid stacks an icon, a
 * title, a wrapping description and an optional badge. Every value comes from bindings against the
 * card's data context, so the same builder serves every report item. Brushes are dynamic
 * resources, and group styling comes from bound style classes, which leaves colors to styles and
 * themes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;

namespace RenlaRa.Desktop.Views.Reports
{
    public partial class ReportGalleryView : UserControl
    {
        private partial class XamlClosure_211
        {
            /// <summary>
            /// Takes the service provider so the static converter resource can be looked up while
            /// the card is built, and returns the root button as the visual for one item.
            /// </summary>
            public static object Build_4(IServiceProvider serviceProvider)
            {
                var cardButton = new Button();
                cardButton.Bind(Button.CommandProperty, new Binding("ViewReportCommand"));
                // A binding with no path passes the data context itself, so the command receives
                // the whole report item rather than one of its properties.
                cardButton.Bind(Button.CommandParameterProperty, new Binding());
                // Binding IsEnabled lets each item disable its own card through its IsEnabled
                // value.
                cardButton.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));
                cardButton.Classes.Add("report-card-button");
                // Only the right and bottom margins are set, which leaves a 16-pixel gap after and
                // below each card.
                cardButton.Margin = new Thickness(0, 0, 16, 16);

                var cardGrid = new Grid();
                cardButton.Content = cardGrid;
                // The rows hold the icon, title, description and badge. The star row gives the
                // description whatever height remains in the fixed 120-pixel card after the three
                // Auto rows are measured, so long text does not make the card taller.
                cardGrid.RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto");
                cardGrid.Width = 180;
                cardGrid.Height = 120;

                var iconBorder = new Border();
                cardGrid.Children.Add(iconBorder);
                Grid.SetRow(iconBorder, 0);
                iconBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));
                iconBorder.CornerRadius = new CornerRadius(8);
                iconBorder.Width = 40;
                iconBorder.Height = 40;
                iconBorder.HorizontalAlignment = HorizontalAlignment.Center;
                iconBorder.Margin = new Thickness(0, 0, 0, 12);

                var reportIcon = new SymbolIcon();
                iconBorder.Child = reportIcon;
                var iconBinding = new Binding("Icon");
                // The converter is looked up once, when the card is built. The cast throws if the
                // resource found is not an IValueConverter.
                iconBinding.Converter = (IValueConverter)new StaticResourceExtension("ReportIconConverter").ProvideValue(serviceProvider);
                reportIcon.Bind(SymbolIcon.SymbolProperty, iconBinding);
                reportIcon.FontSize = 20;
                reportIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                reportIcon.Classes.Add("report-icon");
                // Each flag adds or removes its class as the bound value changes. Together with
                // report-icon, this gives styles one selector per report group. The title below
                // carries the same six flags.
                reportIcon.BindClass("group-spending", new Binding("IsSpendingGroup"), null);
                reportIcon.BindClass("group-income", new Binding("IsIncomeGroup"), null);
                reportIcon.BindClass("group-tax", new Binding("IsTaxGroup"), null);
                reportIcon.BindClass("group-debt", new Binding("IsDebtGroup"), null);
                reportIcon.BindClass("group-investments", new Binding("IsInvestmentsGroup"), null);
                reportIcon.BindClass("group-marketplace", new Binding("IsMarketplaceGroup"), null);

                var titleText = new TextBlock();
                cardGrid.Children.Add(titleText);
                Grid.SetRow(titleText, 1);
                titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
                titleText.FontSize = 16;
                titleText.FontWeight = FontWeight.SemiBold;
                titleText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
                titleText.Classes.Add("report-title");
                titleText.BindClass("group-spending", new Binding("IsSpendingGroup"), null);
                titleText.BindClass("group-income", new Binding("IsIncomeGroup"), null);
                titleText.BindClass("group-tax", new Binding("IsTaxGroup"), null);
                titleText.BindClass("group-debt", new Binding("IsDebtGroup"), null);
                titleText.BindClass("group-investments", new Binding("IsInvestmentsGroup"), null);
                titleText.BindClass("group-marketplace", new Binding("IsMarketplaceGroup"), null);
                titleText.Margin = new Thickness(0, 0, 0, 4);

                var descriptionText = new TextBlock();
                cardGrid.Children.Add(descriptionText);
                Grid.SetRow(descriptionText, 2);
                descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
                descriptionText.FontSize = 13;
                descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                // Wrapping lets the description use several lines within the star row instead of
                // extending past the 180-pixel width.
                descriptionText.TextWrapping = TextWrapping.Wrap;

                var userReportBadge = new Border();
                cardGrid.Children.Add(userReportBadge);
                Grid.SetRow(userReportBadge, 3);
                // The badge shows only when IsUserReport is true. When hidden, it takes no space,
                // so the last Auto row collapses to zero height.
                userReportBadge.Bind(Visual.IsVisibleProperty, new Binding("IsUserReport"));
                userReportBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SemanticWarningMutedBrush"));
                userReportBadge.CornerRadius = new CornerRadius(4);
                userReportBadge.Padding = new Thickness(8, 4, 8, 4);
                userReportBadge.HorizontalAlignment = HorizontalAlignment.Center;
                userReportBadge.Margin = new Thickness(0, 8, 0, 0);

                var badgeText = new TextBlock();
                userReportBadge.Child = badgeText;
                // The badge text comes from DetectedTablesDisplay, so the item decides what the
                // badge says.
                badgeText.Bind(TextBlock.TextProperty, new Binding("DetectedTablesDisplay"));
                badgeText.FontSize = 11;
                badgeText.FontWeight = FontWeight.Medium;
                badgeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticWarningBrush"));

                return cardButton;
            }
        }
    }
}
