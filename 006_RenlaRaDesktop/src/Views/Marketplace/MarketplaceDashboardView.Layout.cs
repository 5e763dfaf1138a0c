/*
 * Builds the whole marketplace dashboard in code when the view is constructed. InitializeLayout
 * registers three local styles, then builds an empty-state panel, an overview header with
 * display-mode toggles, three alternative account-summary layouts, an unmapped-fee banner and two
 * tabbed settlement grids, and stacks them in one scrolling column. All visibility, item sources
 * and commands are string binding paths resolved against the DataContext, so a misspelt or renamed
 * view-model property is not caught at compile time. The helper methods build the toggle buttons,
 * the review button and the settings both grids share.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceDashboardView : UserControl
{
    /// <summary>
    /// Builds the tree eagerly, so the controls exist before any DataContext is assigned. Their
    /// bindings stay unresolved until one is set, and they re-resolve if it changes.
    /// </summary>
    public MarketplaceDashboardView()
    {
        InitializeLayout();
    }

    private void InitializeLayout()
    {
        // These styles live in this control's Styles, so they reach only this view and its
        // descendants. The base display-mode style clears the toggle button background so that
        // only the active mode stands out.
        Styles.Add(new Style(x => x.OfType<Button>().Class("display-mode-btn"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
        });
        // The selector requires both classes, which makes it more specific than the base style, so
        // it wins while a button is active. The "active" class is added and removed by BindClass
        // in CreateDisplayModeButton.
        Styles.Add(new Style(x => x.OfType<Button>().Class("display-mode-btn").Class("active"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryBrush")) }
        });
        // Matches only icons that carry the "active" class themselves. Classes on the parent
        // button do not flow down to its content, which is why CreateDisplayModeButton binds the
        // class on the icon as well.
        Styles.Add(new Style(x => x.OfType<SymbolIcon>().Class("active"))
        {
            Setters = { new Setter(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextInverseBrush")) }
        });

        // Shown by ShowEmptyState, while the header and tabs below use HasAccounts. The view model
        // must keep the two flags opposite, or the empty message and the account content appear
        // together or not at all.
        var emptyState = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(40),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 40, 0, 40),
            [!Visual.IsVisibleProperty] = new Binding("ShowEmptyState"),
            [!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush"),
            Child = new StackPanel
            {
                Spacing = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    new TextBlock
                    {
                        // Static copy with no bindings; only the panel's visibility changes.
                        Text = "No Marketplace Accounts",
                        FontSize = 18,
                        FontWeight = FontWeight.SemiBold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush")
                    },
                    new TextBlock
                    {
                        Text = "Connect your Amazon, Shopify, Etsy, or eBay store to start importing settlement data.",
                        FontSize = 13,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 400,
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush")
                    },
                    new TextBlock
                    {
                        Text = "Use the toolbar above to connect a marketplace.",
                        FontSize = 12,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 8, 0, 0),
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush")
                    }
                }
            }
        };

        // The star column takes the spare width, so the Auto column pins the toggle strip to the
        // right edge. Each toggle sends its own mode to the same command and lights up from its
        // own Show* flag. These are the three flags that the stacked layouts below depend on.
        var overviewHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            [!Visual.IsVisibleProperty] = new Binding("HasAccounts"),
            Children =
            {
                new TextBlock
                {
                    // Attached Grid.Column is set inline; without it, both children would land in
                    // column 0 and overlap.
                    [Grid.ColumnProperty] = 0,
                    Text = "CHANNEL OVERVIEW",
                    FontSize = 12,
                    FontWeight = FontWeight.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush")
                },
                new Border
                {
                    [Grid.ColumnProperty] = 1,
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(2),
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush"),
                    Child = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 2,
                        Children =
                        {
                            CreateDisplayModeButton(MarketplaceCardDisplayMode.DropdownList, "Dropdown list", Symbol.List, "ShowDropdownList"),
                            CreateDisplayModeButton(MarketplaceCardDisplayMode.CompactCards, "Compact cards", Symbol.Apps, "ShowCompactCards"),
                            CreateDisplayModeButton(MarketplaceCardDisplayMode.LargeCards, "Large cards", Symbol.Grid, "ShowLargeCards")
                        }
                    }
                }
            }
        };

        // The three overview layouts all bind to "AccountSummaries" and are stacked in the same panel.
        // Only the one whose mode flag is true is visible, so the view model must keep exactly one
        // of the three flags set, or layouts will double up or vanish.
        var dropdownList = new ComboBox
        {
            MinWidth = 500,
            MaxWidth = 700,
            HorizontalAlignment = HorizontalAlignment.Left,
            [!Visual.IsVisibleProperty] = new Binding("ShowDropdownList"),
            [!ItemsControl.ItemsSourceProperty] = new Binding("AccountSummaries"),
            ItemTemplate = new FuncDataTemplate<MarketplaceSummaryDto>((_, _) => BuildSummaryListItem())
        };

        // FuncTemplate calls its lambda whenever a panel is needed, so each ItemsControl gets its
        // own panel instance. The data-template lambdas ignore the item they are passed. Each
        // built card gets its row from the container's DataContext, a MarketplaceSummaryDto, so
        // anything inside it must be bound and not set from the item directly.
        var compactCards = new ItemsControl
        {
            [!Visual.IsVisibleProperty] = new Binding("ShowCompactCards"),
            [!ItemsControl.ItemsSourceProperty] = new Binding("AccountSummaries"),
            ItemsPanel = new FuncTemplate<Panel>(() => BuildCompactCardsPanel()),
            ItemTemplate = new FuncDataTemplate<MarketplaceSummaryDto>((_, _) => BuildCompactCard())
        };

        // Same source and item type as the compact layout; only the panel and the card builder
        // differ. Switching modes therefore flips visibility rather than rebuilding the data.
        var largeCards = new ItemsControl
        {
            [!Visual.IsVisibleProperty] = new Binding("ShowLargeCards"),
            [!ItemsControl.ItemsSourceProperty] = new Binding("AccountSummaries"),
            ItemsPanel = new FuncTemplate<Panel>(() => BuildLargeCardsPanel()),
            ItemTemplate = new FuncDataTemplate<MarketplaceSummaryDto>((_, _) => BuildLargeCard())
        };

        // Appears only while HasUnmappedFees is true. The badge text comes from UnmappedFeeCount,
        // a separate property, so the view model must update both together for the count to match
        // the banner.
        var unmappedFeesBanner = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            BorderThickness = new Thickness(1),
            [!Visual.IsVisibleProperty] = new Binding("HasUnmappedFees"),
            [!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush"),
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("SemanticWarningBrush"),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children =
                {
                    new StackPanel
                    {
                        // The star column holds the text and the Auto column holds the review
                        // button. CreateReviewButton sets Grid.Column to 1 itself, so it only fits
                        // a grid laid out like this one.
                        [Grid.ColumnProperty] = 0,
                        Spacing = 4,
                        Children =
                        {
                            new StackPanel
                            {
                                // Puts the heading and the count badge side by side, with the
                                // explanatory line stacked beneath them.
                                Orientation = Orientation.Horizontal,
                                Spacing = 8,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // The heading and the badge background share
                                        // SemanticWarningBrush, so a theme change recolours them
                                        // together.
                                        Text = "Needs Attention",
                                        FontSize = 14,
                                        FontWeight = FontWeight.SemiBold,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SemanticWarningBrush")
                                    },
                                    new Border
                                    {
                                        CornerRadius = new CornerRadius(8),
                                        MinWidth = 22,
                                        Height = 22,
                                        Padding = new Thickness(6, 0, 6, 0),
                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("SemanticWarningBrush"),
                                        Child = new TextBlock
                                        {
                                            FontSize = 11,
                                            FontWeight = FontWeight.Bold,
                                            Foreground = Brushes.White,
                                            HorizontalAlignment = HorizontalAlignment.Center,
                                            VerticalAlignment = VerticalAlignment.Center,
                                            [!TextBlock.TextProperty] = new Binding("UnmappedFeeCount")
                                        }
                                    }
                                }
                            },
                            new TextBlock
                            {
                                Text = "Unmapped fee types from imported settlements need categorization.",
                                FontSize = 12,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush")
                            }
                        }
                    },
                    CreateReviewButton()
                }
            }
        };

        var pendingGrid = CreateSettlementGrid("PendingSettlements");
        // Plain text columns bind to a property of the row item, which is the DataGrid's default
        // sort key, so they sort without a SortMemberPath.
        pendingGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Settlement",
            Binding = new Binding("ExternalSettlementId"),
            Width = new DataGridLength(170)
        });
        // "{0:MMM d}" gives an abbreviated month and a day number in the current culture, with no
        // year. Periods that fall in different years can therefore look alike.
        pendingGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "From",
            Binding = new Binding("PeriodStart") { StringFormat = "{0:MMM d}" },
            Width = new DataGridLength(80)
        });
        pendingGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "To",
            Binding = new Binding("PeriodEnd") { StringFormat = "{0:MMM d}" },
            Width = new DataGridLength(80)
        });
        // Template columns have no Binding for the grid to sort by. SortMemberPath names the row
        // property to sort on, and without it this header would not sort. The cell content comes
        // from BuildPendingNetPayoutCell, with the row as its DataContext.
        pendingGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Net Payout",
            Width = new DataGridLength(110),
            SortMemberPath = "NetPayout",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildPendingNetPayoutCell())
        });
        // Sorts on the numeric TotalLines property, not on the text the cell shows.
        pendingGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Lines",
            Width = new DataGridLength(55),
            SortMemberPath = "TotalLines",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildPendingLinesCell())
        });
        // Sorts on UnmappedLines, so rows with unmapped fees can be brought together by clicking
        // the header.
        pendingGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Unmapped",
            Width = new DataGridLength(80),
            SortMemberPath = "UnmappedLines",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildPendingUnmappedCell())
        });
        // Shows the Status value as text, which for a non-string value is its string form.
        pendingGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Status",
            Binding = new Binding("Status"),
            Width = new DataGridLength(85)
        });

        // Uses the same shared settings as the pending grid but a different column set. Here the
        // Date column shows only the period end, and the grid adds account and gross/fee figures.
        var recentGrid = CreateSettlementGrid("RecentSettlements");
        // Labelled "Date" but bound to PeriodEnd, so sorting by this column orders rows by the end
        // of each period.
        recentGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Date",
            Binding = new Binding("PeriodEnd") { StringFormat = "{0:MMM d}" },
            Width = new DataGridLength(80)
        });
        // Binds the account's display name so rows from several marketplaces can be told apart in
        // one list.
        recentGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Account",
            Binding = new Binding("MarketplaceAccountName"),
            Width = new DataGridLength(180)
        });
        // Narrower than the pending grid's Settlement column (150 against 170). Users can still
        // widen it, because resizing is enabled.
        recentGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Settlement",
            Binding = new Binding("ExternalSettlementId"),
            Width = new DataGridLength(150)
        });
        // The Gross, Fees and Net columns each pair a builder method with a SortMemberPath on the
        // matching numeric property, so sorting uses amounts rather than the formatted text.
        recentGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Gross",
            Width = new DataGridLength(100),
            SortMemberPath = "GrossSales",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildRecentGrossCell())
        });
        // Sorts by TotalFees, the numeric fee total behind the cell.
        recentGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Fees",
            Width = new DataGridLength(100),
            SortMemberPath = "TotalFees",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildRecentFeesCell())
        });
        // Same NetPayout sort key as the pending grid's Net Payout column.
        recentGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Net",
            Width = new DataGridLength(100),
            SortMemberPath = "NetPayout",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildRecentNetCell())
        });
        // Same plain status text as the pending grid.
        recentGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Status",
            Binding = new Binding("Status"),
            Width = new DataGridLength(85)
        });
        // The actions column has no header text and no SortMemberPath, so it cannot be sorted.
        recentGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "",
            Width = new DataGridLength(90),
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildRecentActionsCell())
        });

        // Hidden with the overview header whenever HasAccounts is false, leaving only the empty
        // state visible.
        var settlementTabs = new TabControl
        {
            [!Visual.IsVisibleProperty] = new Binding("HasAccounts")
        };
        // The pending tab's header holds a count badge. Its IsVisible binds to the integer
        // PendingSettlements.Count, and Avalonia's default conversion turns 0 into false, so the
        // badge hides when nothing is pending. It updates only if the collection raises change
        // notification for Count.
        settlementTabs.Items.Add(new TabItem
        {
            Header = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new TextBlock
                    {
                        // Label and badge share one horizontal panel, so they are centred on the
                        // same line.
                        Text = "Pending Settlements",
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new Border
                    {
                        CornerRadius = new CornerRadius(8),
                        MinWidth = 20,
                        Height = 20,
                        Padding = new Thickness(5, 0, 5, 0),
                        [!Border.BackgroundProperty] = new DynamicResourceExtension("AccentPrimaryBrush"),
                        [!Visual.IsVisibleProperty] = new Binding("PendingSettlements.Count"),
                        Child = new TextBlock
                        {
                            FontSize = 10,
                            FontWeight = FontWeight.Bold,
                            Foreground = Brushes.White,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            [!TextBlock.TextProperty] = new Binding("PendingSettlements.Count")
                        }
                    }
                }
            },
            Content = pendingGrid
        });
        // A plain string header, with no badge.
        settlementTabs.Items.Add(new TabItem
        {
            Header = "Recent Settlements",
            Content = recentGrid
        });

        // Children stack top to bottom in this order, so the empty state comes first and the tabs
        // last. The ScrollViewer makes the whole page scroll. The grids need their MaxHeight of
        // 400, because inside this unbounded StackPanel they would otherwise grow to fit every
        // row.
        Content = new ScrollViewer
        {
            Content = new StackPanel
            {
                Spacing = 20,
                Margin = new Thickness(0, 16, 0, 16),
                Children =
                {
                    emptyState,
                    overviewHeader,
                    dropdownList,
                    compactCards,
                    largeCards,
                    unmappedFeesBanner,
                    settlementTabs
                }
            }
        };
    }

    /// <summary>
    /// Returns one toggle for the header strip. For example, the "Compact cards" button sends
    /// MarketplaceCardDisplayMode.CompactCards to SetCardDisplayModeCommand and is marked active
    /// while ShowCompactCards is true.
    /// </summary>
    private static Button CreateDisplayModeButton(MarketplaceCardDisplayMode mode, string toolTip, Symbol symbol, string activePath)
    {
        // The command is bound rather than assigned, so it comes from whatever DataContext the
        // button inherits.
        var button = new Button
        {
            CommandParameter = mode,
            Padding = new Thickness(6, 4, 6, 4),
            CornerRadius = new CornerRadius(4),
            [!Button.CommandProperty] = new Binding("SetCardDisplayModeCommand")
        };
        // The tooltip is the only text label, because the button's content is just an icon.
        ToolTip.SetTip(button, toolTip);
        button.Classes.Add("display-mode-btn");
        // BindClass adds "active" while the bound value is true and removes it when it is false.
        button.BindClass("active", new Binding(activePath), null);

        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = 14,
            [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush")
        };
        // The icon needs its own binding to the same path, so that the "active" icon style can
        // match the icon directly.
        icon.BindClass("active", new Binding(activePath), null);
        button.Content = icon;

        return button;
    }

    /// <summary>
    /// Builds the banner's action button, which invokes OpenReviewQueueCommand on the inherited
    /// DataContext.
    /// </summary>
    private static Button CreateReviewButton()
    {
        var button = new Button
        {
            [Grid.ColumnProperty] = 1,
            Content = "Review & Fix",
            Padding = new Thickness(16, 8, 16, 8),
            VerticalAlignment = VerticalAlignment.Center,
            [!Button.CommandProperty] = new Binding("OpenReviewQueueCommand")
        };
        // The "accent" class takes effect only through a Button.accent style among the styles in
        // scope.
        button.Classes.Add("accent");
        return button;
    }

    /// <summary>
    /// Holds the settings shared by both settlement grids; callers add the columns afterwards. The
    /// grids are read-only. CanUserSortColumns binds to IsSortEnabled, so one view-model flag turns
    /// sorting on or off in both grids at once.
    /// </summary>
    private static DataGrid CreateSettlementGrid(string itemsSourcePath)
    {
        return new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            CanUserResizeColumns = true,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            MaxHeight = 400,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Margin = new Thickness(0, 8, 0, 0),
            [!DataGrid.ItemsSourceProperty] = new Binding(itemsSourcePath),
            [!DataGrid.CanUserSortColumnsProperty] = new Binding("IsSortEnabled"),
            [!TemplatedControl.BorderBrushProperty] = new DynamicResourceExtension("BorderDefaultBrush")
        };
    }
}
