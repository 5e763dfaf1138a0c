/*
 * Builds the whole Payees screen in code, with no markup. The constructor calls
 * InitializeComponent once, which stacks a header, summary cards, a toolbar and a shared content
 * row in a grid, then lays a delete confirmation, an edit dialog and a tools overlay over that
 * grid inside a root Panel. Text, counts, commands and visibility come from bindings against the
 * inherited DataContext, and brushes and radii come from dynamic resource lookups. Boolean
 * properties on the bound view model decide which content state and which overlay is visible. The
 * edit dialog and the tools overlay rebind their DataContext to child view models, so bindings
 * inside them resolve against those objects.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Payees;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using ProgressRing = FluentAvalonia.UI.Controls.FAProgressRing;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Payees
{
    public partial class PayeesView : UserControl
    {
        /// <summary>
        /// Icon constants used by the builders below: search box, Tools button, error state, empty
        /// state, delete warning and the edit dialog's close button. Each value is cast from an
        /// integer of the Symbol enum.
        /// </summary>
        private const Symbol SearchSymbol = (Symbol)253;
        private const Symbol ToolsSymbol = (Symbol)814;
        private const Symbol ErrorSymbol = (Symbol)425;
        private const Symbol EmptySymbol = (Symbol)215;
        private const Symbol WarningSymbol = (Symbol)314;
        private const Symbol CloseSymbol = (Symbol)112;

        /// <summary>
        /// The same overlay brush backs the delete and edit dialog backdrops and the tools overlay
        /// background. Immutable brushes can be shared across many controls without copying.
        /// TransparentBrush is only used by the edit dialog's close button.
        /// </summary>
        private static readonly IBrush OverlayBrush = new ImmutableSolidColorBrush(0xF0000000);
        private static readonly IBrush TransparentBrush = new ImmutableSolidColorBrush(0x00FFFFFF);
        /// <summary>
        /// BoxShadows.Parse reads this as offset x, offset y, blur, spread and colour. Here that is
        /// a shadow shifted 8 down with a 32 blur and no spread, parsed separately by each dialog.
        /// </summary>
        private const string ShadowDefinition = "0 8 32 0 #40000000";

        public PayeesView()
        {
            // Nothing here sets DataContext. Every binding in the tree stays unresolved until a
            // DataContext is assigned to the view or inherited from its parent.
            InitializeComponent();
        }

        /// <summary>
        /// Grid rows are chosen by the Grid.Row each builder sets, not by Add order. The header,
        /// summary and toolbar take rows 0 to 2 at natural height, and the four content states all
        /// share the star row 3. Order matters in the root Panel, because later children render
        /// above earlier ones. The two dialogs therefore cover the main grid, and the edit dialog
        /// sits above the delete confirmation. The tools overlay also raises itself with ZIndex
        /// 101.
        /// </summary>
        private void InitializeComponent()
        {
            AutomationProperties.SetAutomationId(this, "PayeesView");
            AutomationProperties.SetName(this, "Payees");

            var mainGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*") };
            mainGrid.Children.Add(BuildHeader());
            mainGrid.Children.Add(BuildSummary());
            mainGrid.Children.Add(BuildToolbar());
            mainGrid.Children.Add(BuildLoadingState());
            mainGrid.Children.Add(BuildErrorState());
            mainGrid.Children.Add(BuildEmptyState());
            mainGrid.Children.Add(BuildPayeeList());

            var root = new Panel();
            root.Children.Add(mainGrid);
            root.Children.Add(BuildDeleteConfirmation());
            root.Children.Add(BuildEditDialog());
            root.Children.Add(BuildToolsOverlay());
            Content = root;
        }

        /// <summary>
        /// Used through the [!Property] indexer, a DynamicResourceExtension becomes a binding to
        /// the resource key. It is resolved from the element's position in the tree and updates
        /// when the resource changes, for example on a theme switch.
        /// </summary>
        private static DynamicResourceExtension Resource(string key) => new DynamicResourceExtension(key);

        /// <summary>
        /// Unlike Resource, this is a one-time lookup made while the control is built. Later
        /// changes to the MonospaceFont resource are not picked up.
        /// </summary>
        private static void ApplyMonospaceFont(TextBlock textBlock)
        {
            // All three conditions must hold. With no running Application, a missing key, or a
            // value that is not a FontFamily, the TextBlock silently keeps its inherited font.
            if (Avalonia.Application.Current != null
                && Avalonia.Application.Current.TryFindResource("MonospaceFont", out var value)
                && value is FontFamily font)
            {
                textBlock.FontFamily = font;
            }
        }

        /// <summary>
        /// The margin parameter lets callers add space beyond the column's Spacing. Passing default
        /// gives a zero margin. The OPTIONS header passes a top margin of 12, so its gap from the
        /// type field is 20 spacing plus 12, which is 32.
        /// </summary>
        private static TextBlock SectionHeader(string text, Thickness margin) => new TextBlock
        {
            Text = text,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 1,
            Margin = margin,
            [!TextBlock.ForegroundProperty] = Resource("TextTertiaryBrush")
        };

        private static TextBlock FieldLabel(string text) => new TextBlock
        {
            Text = text,
            FontSize = 13,
            FontWeight = FontWeight.Medium,
            [!TextBlock.ForegroundProperty] = Resource("TextPrimaryBrush")
        };

        private static TextBlock FieldHint(string text) => new TextBlock
        {
            Text = text,
            FontSize = 12,
            [!TextBlock.ForegroundProperty] = Resource("TextTertiaryBrush")
        };

        /// <summary>
        /// Row 0 of the main grid. The 24 bottom margin separates the title block from the summary
        /// cards.
        /// </summary>
        private static Control BuildHeader()
        {
            var titles = new StackPanel
            {
                Children =
                {
                    new TextBlock
                    {
                        Text = "Payees",
                        FontSize = 30,
                        FontWeight = FontWeight.SemiBold,
                        [!TextBlock.ForegroundProperty] = Resource("TextPrimaryBrush")
                    },
                    new TextBlock
                    {
                        Text = "Manage payee names, default categories, and auto-categorization rules",
                        FontSize = 14,
                        Margin = new Thickness(0, 8, 0, 0),
                        [!TextBlock.ForegroundProperty] = Resource("TextSecondaryBrush")
                    }
                }
            };

            // The titles block has no Grid.Column set, so it lands in the star column 0 and takes
            // the available width.
            return new Grid
            {
                [Grid.RowProperty] = 0,
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 24),
                Children = { titles }
            };
        }

        /// <summary>
        /// Two equal star columns split the row in half. The cards' inner margins of 8 each add up
        /// to a 16 gap between them, while their outer edges stay flush with the grid.
        /// </summary>
        private static Control BuildSummary()
        {
            return new Grid
            {
                [Grid.RowProperty] = 1,
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                Margin = new Thickness(0, 0, 0, 24),
                Children =
                {
                    BuildStatCard(0, "Active Payees", "ActivePayees",
                        "SemanticSuccessMutedBrush", "SemanticSuccessBrush", new Thickness(0, 0, 8, 0)),
                    BuildStatCard(1, "With Default Category", "CategorizedPayees",
                        "AccentPrimaryMutedBrush", "AccentPrimaryBrush", new Thickness(8, 0, 0, 0))
                }
            };
        }

        /// <summary>
        /// countPath is a binding path on the inherited DataContext, such as ActivePayees. The two
        /// resource keys pair a muted background with a stronger foreground, and the title and the
        /// count share that foreground.
        /// </summary>
        private static Border BuildStatCard(int column, string title, string countPath,
            string backgroundKey, string foregroundKey, Thickness margin)
        {
            var count = new TextBlock
            {
                FontSize = 24,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0, 4, 0, 0),
                [!TextBlock.TextProperty] = new Binding(countPath),
                [!TextBlock.ForegroundProperty] = Resource(foregroundKey)
            };
            // The monospace font is set here, after the TextBlock exists, because it comes from a
            // one-time lookup rather than a resource binding.
            ApplyMonospaceFont(count);

            return new Border
            {
                [Grid.ColumnProperty] = column,
                [!Border.BackgroundProperty] = Resource(backgroundKey),
                [!Border.CornerRadiusProperty] = Resource("RadiusMedium"),
                Padding = new Thickness(16),
                Margin = margin,
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            Text = title,
                            FontSize = 14,
                            FontWeight = FontWeight.Medium,
                            [!TextBlock.ForegroundProperty] = Resource(foregroundKey)
                        },
                        count
                    }
                }
            };
        }

        /// <summary>
        /// Row 2 of the main grid. The search box sits in the star column and is capped at 400 wide
        /// and left-aligned, so it does not stretch across wide windows. The toggle and Tools
        /// button stay in the Auto column on the right.
        /// </summary>
        private static Control BuildToolbar()
        {
            // TextBox.Text binds two-way by default, so each edit is written back to SearchText on
            // the view model.
            var search = new TextBox
            {
                [!TextBox.TextProperty] = new Binding("SearchText"),
                Watermark = "Search payees...",
                MaxWidth = 400,
                HorizontalAlignment = HorizontalAlignment.Left,
                InnerLeftContent = new SymbolIcon
                {
                    Symbol = SearchSymbol,
                    FontSize = 16,
                    Margin = new Thickness(8, 0, 8, 0)
                }
            };
            // A stable automation id lets automation clients find the search box without relying
            // on its watermark text.
            AutomationProperties.SetAutomationId(search, "PayeeSearchBox");

            var toolsButton = new Button
            {
                [!Button.CommandProperty] = new Binding("OpenPayeeToolsCommand"),
                Padding = new Thickness(16, 8, 16, 8),
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        new SymbolIcon { Symbol = ToolsSymbol, FontSize = 16 },
                        new TextBlock { Text = "Tools", VerticalAlignment = VerticalAlignment.Center }
                    }
                }
            };
            // The accent style class selects the theme's accent button look instead of the default
            // button style.
            toolsButton.Classes.Add("accent");

            var actions = new StackPanel
            {
                [Grid.ColumnProperty] = 1,
                Orientation = Orientation.Horizontal,
                Spacing = 12,
                Children =
                {
                    new ToggleSwitch
                    {
                        // IsChecked binds two-way by default, so flipping the switch writes
                        // ShowHidden back to the view model. The labels change with the switch's
                        // state.
                        [!ToggleButton.IsCheckedProperty] = new Binding("ShowHidden"),
                        OnContent = "Show Hidden",
                        OffContent = "Hide Hidden"
                    },
                    toolsButton
                }
            };

            return new Grid
            {
                [Grid.RowProperty] = 2,
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 16),
                Children = { search, actions }
            };
        }

        /// <summary>
        /// The loading, error, empty and list states are all placed in row 3 and overlap in the
        /// same cell. Only their bound flags decide which one is visible, so when more than one
        /// flag is true the states draw on top of one another.
        /// </summary>
        private static Control BuildLoadingState()
        {
            return new Panel
            {
                [Grid.RowProperty] = 3,
                [!Visual.IsVisibleProperty] = new Binding("IsLoading"),
                Children =
                {
                    new StackPanel
                    {
                        // Centring the inner stack puts the spinner and its label in the middle of
                        // the whole content row.
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Spacing = 16,
                        Children =
                        {
                            new ProgressRing { IsIndeterminate = true, Width = 48, Height = 48 },
                            new TextBlock
                            {
                                Text = "Loading payees...",
                                FontSize = 14,
                                [!TextBlock.ForegroundProperty] = Resource("TextSecondaryBrush")
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Shown when HasError is true. ErrorMessage and the Retry button's LoadPayeesCommand
        /// resolve against the same page DataContext, so Retry runs the same command that loads
        /// payees.
        /// </summary>
        private static Control BuildErrorState()
        {
            return new Panel
            {
                [Grid.RowProperty] = 3,
                [!Visual.IsVisibleProperty] = new Binding("HasError"),
                Children =
                {
                    new Border
                    {
                        [!Border.BackgroundProperty] = Resource("SemanticErrorMutedBrush"),
                        [!Border.BorderBrushProperty] = Resource("SemanticErrorBrush"),
                        [!Border.CornerRadiusProperty] = Resource("RadiusMedium"),
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(24),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                new SymbolIcon
                                {
                                    // The icon is tinted with the same error brush as the border
                                    // and the message text.
                                    Symbol = ErrorSymbol,
                                    FontSize = 32,
                                    [!FAIconElement.ForegroundProperty] = Resource("SemanticErrorBrush")
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
                                    [!TextBlock.ForegroundProperty] = Resource("SemanticErrorBrush"),
                                    TextWrapping = TextWrapping.Wrap,
                                    TextAlignment = TextAlignment.Center
                                },
                                new Button
                                {
                                    Content = "Retry",
                                    [!Button.CommandProperty] = new Binding("LoadPayeesCommand"),
                                    HorizontalAlignment = HorizontalAlignment.Center
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Shown when ShowEmptyState is true. The text is fixed, and only the visibility flag is
        /// bound.
        /// </summary>
        private static Control BuildEmptyState()
        {
            return new Panel
            {
                [Grid.RowProperty] = 3,
                [!Visual.IsVisibleProperty] = new Binding("ShowEmptyState"),
                Children =
                {
                    new Border
                    {
                        // The message block is capped at 400 wide and centred, so on wide windows
                        // it stays a compact card rather than stretching across row 3.
                        [!Border.BackgroundProperty] = Resource("BackgroundSecondaryBrush"),
                        [!Border.CornerRadiusProperty] = Resource("RadiusLarge"),
                        Padding = new Thickness(48),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = new StackPanel
                        {
                            Spacing = 16,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Children =
                            {
                                new SymbolIcon
                                {
                                    Symbol = EmptySymbol,
                                    FontSize = 64,
                                    [!FAIconElement.ForegroundProperty] = Resource("TextTertiaryBrush")
                                },
                                new TextBlock
                                {
                                    Text = "No payees yet",
                                    FontSize = 20,
                                    FontWeight = FontWeight.SemiBold,
                                    [!TextBlock.ForegroundProperty] = Resource("TextPrimaryBrush"),
                                    HorizontalAlignment = HorizontalAlignment.Center
                                },
                                new TextBlock
                                {
                                    Text = "Payees are automatically created when you import or add transactions. Come back here to set default categories for auto-categorization.",
                                    [!TextBlock.ForegroundProperty] = Resource("TextSecondaryBrush"),
                                    TextAlignment = TextAlignment.Center,
                                    TextWrapping = TextWrapping.Wrap,
                                    MaxWidth = 400
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// This is the only builder here that is not static, because it uses the class members
        /// ItemsPanelTemplate and BuildPayeeRow. The horizontal scroll bar is disabled, so rows are
        /// constrained to the viewport width, and vertical scrolling appears only when the rows
        /// overflow.
        /// </summary>
        private Control BuildPayeeList()
        {
            // The list uses the same row 3 as the other states and is shown by HasPayees.
            return new ScrollViewer
            {
                [Grid.RowProperty] = 3,
                [!Visual.IsVisibleProperty] = new Binding("HasPayees"),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Payees"),
                    ItemsPanel = ItemsPanelTemplate,
                    ItemTemplate = new FuncDataTemplate<PayeeItemViewModel>((_, _) => BuildPayeeRow())
                }
            };
        }

        /// <summary>
        /// Built as an in-window overlay, not a separate window. The page view model drives it
        /// through IsDeleteDialogOpen, PayeeToDelete and PayeeHasUsage, and closes or confirms it
        /// through CloseDeleteDialogCommand and DeletePayeeCommand.
        /// </summary>
        private static Control BuildDeleteConfirmation()
        {
            var title = new StackPanel
            {
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    new SymbolIcon
                    {
                        // A warning-tinted icon above the title marks this as a destructive
                        // action.
                        Symbol = WarningSymbol,
                        FontSize = 48,
                        [!FAIconElement.ForegroundProperty] = Resource("SemanticWarningBrush"),
                        HorizontalAlignment = HorizontalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = "Delete Payee?",
                        FontSize = 20,
                        FontWeight = FontWeight.SemiBold,
                        HorizontalAlignment = HorizontalAlignment.Center
                    }
                }
            };

            // Shown only when PayeeHasUsage is true. The plain never-used message below is bound
            // to the negation of the same flag, so exactly one of the two messages appears for any
            // value.
            var usedWarning = new Border
            {
                [!Border.BackgroundProperty] = Resource("SemanticWarningMutedBrush"),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16),
                [!Visual.IsVisibleProperty] = new Binding("PayeeHasUsage"),
                Child = new StackPanel
                {
                    Spacing = 8,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "This payee has been used in transactions.",
                            FontSize = 13,
                            FontWeight = FontWeight.Medium,
                            [!TextBlock.ForegroundProperty] = Resource("SemanticWarningBrush"),
                            TextWrapping = TextWrapping.Wrap,
                            TextAlignment = TextAlignment.Center
                        },
                        new TextBlock
                        {
                            Text = "Consider hiding the payee instead of deleting it to preserve your transaction history.",
                            FontSize = 12,
                            [!TextBlock.ForegroundProperty] = Resource("TextSecondaryBrush"),
                            TextWrapping = TextWrapping.Wrap,
                            TextAlignment = TextAlignment.Center
                        }
                    }
                }
            };

            // The name comes from the nested path PayeeToDelete.Name. If PayeeToDelete is null,
            // the binding yields no value and the line shows empty.
            var details = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("PayeeToDelete.Name"),
                        FontSize = 16,
                        FontWeight = FontWeight.Medium,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        [!TextBlock.ForegroundProperty] = Resource("TextPrimaryBrush")
                    },
                    usedWarning,
                    new TextBlock
                    {
                        Text = "This payee has never been used and can be safely deleted.",
                        FontSize = 13,
                        [!TextBlock.ForegroundProperty] = Resource("TextSecondaryBrush"),
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center,
                        [!Visual.IsVisibleProperty] = new Binding("!PayeeHasUsage")
                    }
                }
            };

            // Cancel and Delete sit side by side with fixed minimum widths so they stay the same
            // size. Delete takes the error brush as its background to stand out as the destructive
            // choice.
            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    new Button
                    {
                        Content = "Cancel",
                        [!Button.CommandProperty] = new Binding("CloseDeleteDialogCommand"),
                        Padding = new Thickness(24, 10, 24, 10),
                        MinWidth = 100
                    },
                    new Button
                    {
                        [!Button.CommandProperty] = new Binding("DeletePayeeCommand"),
                        [!TemplatedControl.BackgroundProperty] = Resource("SemanticErrorBrush"),
                        [!TemplatedControl.ForegroundProperty] = Resource("TextInverseBrush"),
                        Padding = new Thickness(24, 10, 24, 10),
                        MinWidth = 100,
                        Content = new TextBlock { Text = "Delete" }
                    }
                }
            };

            // Both children share one cell. The backdrop Border fills the whole window behind the
            // card, and because it has a background it receives pointer hits and keeps clicks from
            // reaching the main grid. It has no click handler, so clicking the backdrop does not
            // close the dialog.
            return new Panel
            {
                [!Visual.IsVisibleProperty] = new Binding("IsDeleteDialogOpen"),
                Children =
                {
                    new Border { Background = OverlayBrush },
                    new Border
                    {
                        [!Border.BackgroundProperty] = Resource("BackgroundPrimaryBrush"),
                        [!Border.BorderBrushProperty] = Resource("BorderDefaultBrush"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(12),
                        BoxShadow = BoxShadows.Parse(ShadowDefinition),
                        MinWidth = 400,
                        MaxWidth = 500,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Padding = new Thickness(24),
                        Child = new StackPanel
                        {
                            Spacing = 20,
                            Children = { title, details, buttons }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Only dialogGrid has its DataContext rebound to EditorViewModel. The outer Panel's
        /// IsEditDialogOpen therefore still resolves against the page view model, while every
        /// binding in the header, body and footer resolves against the editor.
        /// </summary>
        private static Control BuildEditDialog()
        {
            // In the Auto, star, Auto rows, the header and footer keep their natural height. When
            // the window is too short, only the body row shrinks and its ScrollViewer scrolls.
            var dialogGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                [!StyledElement.DataContextProperty] = new Binding("EditorViewModel")
            };
            // Each part sets its own Grid.Row (0, 1 and 2), so these calls place the parts by that
            // property rather than by order.
            dialogGrid.Children.Add(BuildEditHeader());
            dialogGrid.Children.Add(BuildEditBody());
            dialogGrid.Children.Add(BuildEditFooter());

            // The card width is bounded between 700 and 900. It has no padding of its own, because
            // the header, body and footer each pad themselves so their dividing borders reach the
            // card edges.
            return new Panel
            {
                [!Visual.IsVisibleProperty] = new Binding("IsEditDialogOpen"),
                Children =
                {
                    new Border { Background = OverlayBrush },
                    new Border
                    {
                        [!Border.BackgroundProperty] = Resource("BackgroundPrimaryBrush"),
                        [!Border.BorderBrushProperty] = Resource("BorderDefaultBrush"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(12),
                        BoxShadow = BoxShadows.Parse(ShadowDefinition),
                        MinWidth = 700,
                        MaxWidth = 900,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = dialogGrid
                    }
                }
            };
        }

        /// <summary>
        /// The usage line is built from inlines so UsageCount and LastUsedDisplay can be bound
        /// inside fixed text. A UsageCount of 12, for example, appears as Used in 12 transactions.
        /// </summary>
        private static Control BuildEditHeader()
        {
            var usage = new TextBlock
            {
                [!TextBlock.ForegroundProperty] = Resource("TextSecondaryBrush"),
                FontSize = 13,
                Margin = new Thickness(0, 4, 0, 0),
                Inlines =
                {
                    new Run("Used in"),
                    " ",
                    new Run { [!Run.TextProperty] = new Binding("UsageCount") },
                    " ",
                    new Run("transactions"),
                    " ",
                    new Run(" | Last used:"),
                    " ",
                    new Run { [!Run.TextProperty] = new Binding("LastUsedDisplay") }
                }
            };

            var titles = new StackPanel
            {
                Children =
                {
                    new TextBlock
                    {
                        Text = "Edit Payee",
                        FontSize = 20,
                        FontWeight = FontWeight.SemiBold,
                        [!TextBlock.ForegroundProperty] = Resource("TextPrimaryBrush")
                    },
                    usage
                }
            };

            // The close button runs the editor's CancelCommand, the same command as the footer's
            // Cancel button, so both ways of leaving behave identically.
            var closeButton = new Button
            {
                [Grid.ColumnProperty] = 1,
                [!Button.CommandProperty] = new Binding("CancelCommand"),
                Background = TransparentBrush,
                Padding = new Thickness(8),
                VerticalAlignment = VerticalAlignment.Top,
                Content = new SymbolIcon { Symbol = CloseSymbol, FontSize = 18 }
            };

            // A bottom-only border of thickness 1 draws the divider between the header and the
            // body.
            return new Border
            {
                [Grid.RowProperty] = 0,
                Padding = new Thickness(24, 20, 24, 20),
                [!Border.BorderBrushProperty] = Resource("BorderDefaultBrush"),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = { titles, closeButton }
                }
            };
        }

        /// <summary>
        /// Two star columns around a fixed 24 gutter hold the form. On the minimum 700 wide card,
        /// the 24 padding on each side leaves 652, which after the gutter gives each column 314.
        /// </summary>
        private static Control BuildEditBody()
        {
            // The red asterisk only marks Name as required. Nothing in this layout enforces it,
            // and the text box writes Name back two-way by default.
            var nameField = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 4,
                        Children =
                        {
                            FieldLabel("Name"),
                            new TextBlock
                            {
                                Text = "*",
                                FontSize = 13,
                                [!TextBlock.ForegroundProperty] = Resource("SemanticErrorBrush")
                            }
                        }
                    },
                    new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("Name"),
                        Watermark = "Payee name",
                        FontSize = 14,
                        Padding = new Thickness(12, 10, 12, 10)
                    }
                }
            };

            // The category picker receives its choices from CategoryLookupItems and its selection
            // through SelectedCategoryId on the editor view model.
            var categoryField = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    FieldLabel("Default Category"),
                    new CategoryAutoComplete
                    {
                        [!CategoryAutoComplete.CategoriesProperty] = new Binding("CategoryLookupItems"),
                        [!CategoryAutoComplete.SelectedCategoryIdProperty] = new Binding("SelectedCategoryId"),
                        Watermark = "Search categories...",
                        IncludeNoCategoryOption = true
                    },
                    FieldHint("New transactions with this payee will be automatically categorized")
                }
            };

            var basicColumn = new StackPanel
            {
                [Grid.ColumnProperty] = 0,
                Spacing = 20,
                Children =
                {
                    SectionHeader("BASIC INFORMATION", default),
                    nameField,
                    categoryField
                }
            };

            // The ComboBox lists BusinessTypes, and SelectedItem binds two-way by default to
            // SelectedBusinessType.
            var typeField = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    FieldLabel("Type"),
                    new ComboBox
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("BusinessTypes"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedBusinessType"),
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        FontSize = 14,
                        Padding = new Thickness(12, 10, 12, 10)
                    },
                    FieldHint("Business expenses can be tracked separately for tax purposes")
                }
            };

            // The hide toggle sits in the Auto column at the right, with its label and description
            // filling the star column beside it. IsHidden is written back two-way.
            var hideOption = new Border
            {
                [!Border.BackgroundProperty] = Resource("BackgroundSecondaryBrush"),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new StackPanel
                        {
                            VerticalAlignment = VerticalAlignment.Center,
                            Children =
                            {
                                new TextBlock
                                {
                                    Text = "Hide Payee",
                                    FontSize = 14,
                                    FontWeight = FontWeight.Medium,
                                    [!TextBlock.ForegroundProperty] = Resource("TextPrimaryBrush")
                                },
                                new TextBlock
                                {
                                    Text = "Hidden payees won't appear in lists or suggestions",
                                    FontSize = 12,
                                    [!TextBlock.ForegroundProperty] = Resource("TextSecondaryBrush")
                                }
                            }
                        },
                        new ToggleSwitch
                        {
                            [Grid.ColumnProperty] = 1,
                            [!ToggleButton.IsCheckedProperty] = new Binding("IsHidden"),
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                }
            };

            // HasError and ErrorMessage here belong to the editor view model, not to the page
            // properties of the same names used by the row-3 error state. A save error therefore
            // shows inside the dialog.
            var errorBox = new Border
            {
                [!Border.BackgroundProperty] = Resource("SemanticErrorMutedBrush"),
                [!Border.BorderBrushProperty] = Resource("SemanticErrorBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12),
                [!Visual.IsVisibleProperty] = new Binding("HasError"),
                Child = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
                    [!TextBlock.ForegroundProperty] = Resource("SemanticErrorBrush"),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 13
                }
            };

            // The classification column goes in grid column 2. Column 1 is the fixed 24 gutter and
            // is left empty as spacing.
            var classificationColumn = new StackPanel
            {
                [Grid.ColumnProperty] = 2,
                Spacing = 20,
                Children =
                {
                    SectionHeader("CLASSIFICATION", default),
                    typeField,
                    SectionHeader("OPTIONS", new Thickness(0, 12, 0, 0)),
                    hideOption,
                    errorBox
                }
            };

            // Row 1 of the dialog grid. Only vertical scrolling is allowed, so the two form
            // columns always fit the card width.
            return new ScrollViewer
            {
                [Grid.RowProperty] = 1,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = new StackPanel
                {
                    Margin = new Thickness(24, 20, 24, 24),
                    Children =
                    {
                        new Grid
                        {
                            // Both star columns share the width left after the gutter equally,
                            // whatever the card's final width between 700 and 900.
                            ColumnDefinitions = new ColumnDefinitions("*,24,*"),
                            Children = { basicColumn, classificationColumn }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The star column 0 is left empty to push both buttons to the right edge of the footer.
        /// </summary>
        private static Control BuildEditFooter()
        {
            // Disabled while the editor's IsLoading is true, using the negation syntax in the
            // binding path, so the dialog cannot be cancelled halfway through a save.
            var cancelButton = new Button
            {
                [Grid.ColumnProperty] = 1,
                Content = "Cancel",
                [!Button.CommandProperty] = new Binding("CancelCommand"),
                Padding = new Thickness(24, 10, 24, 10),
                MinWidth = 100,
                Margin = new Thickness(0, 0, 12, 0),
                [!InputElement.IsEnabledProperty] = new Binding("!IsLoading")
            };

            // Save is disabled under the same IsLoading condition as Cancel, and it shows a small
            // spinner beside its label during that time.
            var saveButton = new Button
            {
                [Grid.ColumnProperty] = 2,
                [!Button.CommandProperty] = new Binding("SaveCommand"),
                [!InputElement.IsEnabledProperty] = new Binding("!IsLoading"),
                [!TemplatedControl.BackgroundProperty] = Resource("AccentPrimaryBrush"),
                [!TemplatedControl.ForegroundProperty] = Resource("TextInverseBrush"),
                Padding = new Thickness(24, 10, 24, 10),
                MinWidth = 120,
                CornerRadius = new CornerRadius(6),
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        new ProgressRing
                        {
                            // Bound to IsLoading without negation, the opposite of the buttons'
                            // IsEnabled, so the spinner appears exactly while both buttons are
                            // disabled.
                            Width = 16,
                            Height = 16,
                            IsIndeterminate = true,
                            [!Visual.IsVisibleProperty] = new Binding("IsLoading")
                        },
                        new TextBlock { Text = "Save" }
                    }
                }
            };

            // A top-only border of thickness 1 and a secondary background set the footer apart
            // from the scrolling body.
            return new Border
            {
                [Grid.RowProperty] = 2,
                Padding = new Thickness(24, 16, 24, 16),
                [!Border.BorderBrushProperty] = Resource("BorderDefaultBrush"),
                BorderThickness = new Thickness(0, 1, 0, 0),
                [!Border.BackgroundProperty] = Resource("BackgroundSecondaryBrush"),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                    Children = { cancelButton, saveButton }
                }
            };
        }

        /// <summary>
        /// Unlike the two dialogs, the backdrop brush is set on the Panel itself, and ZIndex 101
        /// keeps the overlay above its siblings regardless of Add order. IsVisible resolves against
        /// the page view model, because only the PayeeToolsDialog rebinds its DataContext.
        /// </summary>
        private static Control BuildToolsOverlay()
        {
            return new Panel
            {
                [!Visual.IsVisibleProperty] = new Binding("IsPayeeToolsOpen"),
                ZIndex = 101,
                Background = OverlayBrush,
                Children =
                {
                    new PayeeToolsDialog
                    {
                        // The tools dialog gets PayeeToolsViewModel as its DataContext and
                        // stretches to fill the window, leaving a 32 margin on every side through
                        // which the backdrop shows.
                        [!StyledElement.DataContextProperty] = new Binding("PayeeToolsViewModel"),
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Margin = new Thickness(32)
                    }
                }
            };
        }
    }
}
