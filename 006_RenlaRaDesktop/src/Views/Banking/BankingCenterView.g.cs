#pragma warning disable CA1061
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Banking
{
    /// <summary>
    /// BankingCenterView
    /// </summary>
    public partial class BankingCenterView : global::Avalonia.Controls.UserControl
    {
        private partial class TransactionRowTemplates
        {
            public static object BuildSelectionAndBadgesCell(global::System.IServiceProvider serviceProvider)
            {
                var grid = new Grid();
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(20.0, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(20.0, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(20.0, GridUnitType.Pixel))
                };

                var selectionBox = new CheckBox
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(4.0, 0.0, 0.0, 0.0)
                };
                Grid.SetColumn(selectionBox, 0);
                selectionBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
                grid.Children.Add(selectionBox);

                grid.Children.Add(CreateBadge(1, "IsTransfer", "AccentPrimaryBrush", "TransferTooltip", "⇄"));
                grid.Children.Add(CreateBadge(2, "IsTransferCandidate", "SemanticWarningBrush", "TransferTooltip", "⇄?"));
                grid.Children.Add(CreateBadge(3, "HasWarning", "SemanticWarningBrush", "WarningTooltip", "⚠"));

                return grid;

                static Border CreateBadge(int column, string visibilityPath, string brushKey, string toolTipPath, string text)
                {
                    var badge = new Border
                    {
                        CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0),
                        Padding = new Thickness(3.0, 1.0, 3.0, 1.0),
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                    Grid.SetColumn(badge, column);
                    badge.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                    badge.Bind(Border.BackgroundProperty, new DynamicResourceExtension(brushKey));
                    badge.Bind(ToolTip.TipProperty, new Binding(toolTipPath));

                    var label = new TextBlock
                    {
                        Text = text,
                        FontSize = 10.0,
                        FontWeight = FontWeight.Bold
                    };
                    label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextInverseBrush"));
                    badge.Child = label;

                    return badge;
                }
            }
        }
    }
}

#pragma warning restore CA1061
