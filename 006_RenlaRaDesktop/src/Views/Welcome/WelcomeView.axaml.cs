/*
 * Builds the welcome screen in code: a rounded card with a narrow strip, a fixed-width branding
 * column and a scrolling column of actions, with a loading overlay and a wizard overlay stacked
 * over the card. Most interactive parts reach the data context through string-path bindings for
 * commands, visibility flags, recent files and error text, so a renamed view-model member only
 * shows up at run time, as a control left unbound. Most colours come from theme resources through
 * BindResource, which follows resource changes, while the branding column, swatches and spinner
 * use fixed ARGB values. One element is registered in a fresh name scope, which is completed once
 * the tree is built.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Welcome;

namespace RenlaRa.Desktop.Views.Welcome
{
    public partial class WelcomeView : UserControl
    {
        /// <summary>
        /// Creates the whole visual tree and assigns it to Content, replacing whatever Content held
        /// before.
        /// </summary>
        private void BuildLayout()
        {
            // The styles go into this control's Styles collection, so their selectors reach every
            // descendant created below, including buttons made by the static helpers.
            AddStyles();

            // One scope collects the names registered while the tree is built.
            // CreateSampleDataButton registers "SampleCallout" in it, so the scope must exist
            // before CreateActionsPanel runs.
            var nameScope = new NameScope();

            var rootGrid = new Grid();
            Content = rootGrid;

            // Main card with a thin accent strip on the left
            var mainBorder = new Border
            {
                CornerRadius = new CornerRadius(12),
                ClipToBounds = true,
            };
            BindResource(mainBorder, Border.BackgroundProperty, "PrimaryBrush");
            rootGrid.Children.Add(mainBorder);

            // "6,*" gives the strip a fixed 6-pixel column and the rest to the content; on a card
            // 1000 pixels wide the content column gets 994.
            var mainGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("6,*") };
            mainBorder.Child = mainGrid;

            var accentStrip = new Border();
            Grid.SetColumn(accentStrip, 0);
            BindResource(accentStrip, Border.BackgroundProperty, "PrimaryBrush");
            mainGrid.Children.Add(accentStrip);

            // Corner radii are listed top-left, top-right, bottom-right, bottom-left, so only the
            // right corners are rounded. The left edge meets the strip square, and the right edge
            // follows the card's 12-pixel outer radius.
            var contentBorder = new Border { CornerRadius = new CornerRadius(0, 12, 12, 0) };
            Grid.SetColumn(contentBorder, 1);
            BindResource(contentBorder, Border.BackgroundProperty, "BackgroundPrimaryBrush");
            mainGrid.Children.Add(contentBorder);

            // The branding column is fixed at 400 pixels and the actions take the remainder, for
            // example 594 of a 994-pixel content area.
            var contentGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("400,*") };
            contentBorder.Child = contentGrid;

            // Each panel sets its own Grid.Column inside its factory (0 for branding, 1 for
            // actions), so the order of these two Add calls does not decide placement.
            contentGrid.Children.Add(CreateBrandingPanel());
            contentGrid.Children.Add(CreateActionsPanel(nameScope));

            // Both overlays share rootGrid's single cell with mainBorder and are added after it,
            // so they draw over the card. The dialog overlay comes last and lies above the loading
            // overlay when both are visible. Each overlay's own 12-pixel radius matches the card.
            rootGrid.Children.Add(CreateLoadingOverlay());
            rootGrid.Children.Add(CreateDialogOverlay());

            // The scope is attached to this control and completed only after every registration
            // made during construction; nothing later in this code registers a name.
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private void AddStyles()
        {
            // Base look for the five buttons built by CreateActionButton: stretched across the
            // column with content on the left. Background and border use DynamicResourceExtension,
            // so a theme switch restyles them.
            Styles.Add(new Style(x => x.OfType<Button>().Class("action-button"))
            {
                Setters =
                {
                    new Setter(Button.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(Button.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
                    new Setter(Button.PaddingProperty, new Thickness(16, 14, 16, 14)),
                    new Setter(Button.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush")),
                    new Setter(Button.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")),
                    new Setter(Button.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Button.CornerRadiusProperty, new CornerRadius(8)),
                },
            });

            // Applies while the pointer is over an action button. It lists only the two properties
            // it swaps; everything else still comes from the base style above.
            Styles.Add(new Style(x => x.OfType<Button>().Class("action-button").Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Button.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush")),
                    new Setter(Button.BorderBrushProperty, new DynamicResourceExtension("PrimaryBrush")),
                },
            });

            // Matches the callout by its Name property. A border of 2 plus padding of 17 totals 19
            // pixels per side, the same sum as the border of 1 and padding of 18 set on the
            // callout in CreateSampleDataButton.
            Styles.Add(new Style(x => x.OfType<Border>().Name("SampleCallout").Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BorderThicknessProperty, new Thickness(2)),
                    new Setter(Decorator.PaddingProperty, new Thickness(17, 15, 17, 15)),
                },
            });

            // Two counter-rotating rings. The outer one turns 360 degrees every 2 seconds and the
            // inner one turns -360 degrees (the other way) every 3 seconds, so their relative
            // position keeps shifting.
            Styles.Add(CreateSpinnerStyle("spinner-outer", TimeSpan.FromSeconds(2), 360d));
            Styles.Add(CreateSpinnerStyle("spinner-inner", TimeSpan.FromSeconds(3), -360d));
        }

        /// <summary>
        /// Returns a style whose animation sweeps the rotation angle from 0 at cue 0 to endAngle at
        /// cue 1 and repeats without end. The keyframes target RotateTransform.AngleProperty, which
        /// Avalonia applies to the element's RenderTransform, so a matching Border needs a
        /// RotateTransform. The setters supply one centred on the element at relative point 0.5,
        /// 0.5.
        /// </summary>
        private static Style CreateSpinnerStyle(string className, TimeSpan duration, double endAngle)
        {
            return new Style(x => x.OfType<Border>().Class(className))
            {
                Animations =
                {
                    new Animation
                    {
                        // Duration is one full sweep. For example, 2 seconds for 360 degrees is
                        // 180 degrees per second.
                        Duration = duration,
                        IterationCount = IterationCount.Infinite,
                        Children =
                        {
                            new KeyFrame
                            {
                                Cue = new Cue(0d),
                                Setters = { new Setter(RotateTransform.AngleProperty, 0d) },
                            },
                            new KeyFrame
                            {
                                Cue = new Cue(1d),
                                Setters = { new Setter(RotateTransform.AngleProperty, endAngle) },
                            },
                        },
                    },
                },
                Setters =
                {
                    new Setter(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative)),
                    new Setter(Visual.RenderTransformProperty, new RotateTransform()),
                },
            };
        }

        /// <summary>
        /// Builds column 0: a diagonal gradient background, a centred hero block (icon tile,
        /// two-part name, tagline, a small gradient rule and a slogan) and a two-line footer pinned
        /// to the bottom row. Nothing here is bound to the data context or to theme resources, so
        /// it looks the same in every theme.
        /// </summary>
        private static Control CreateBrandingPanel()
        {
            // The gradient runs from the top-left to the bottom-right corner. The first and last
            // stops share one colour, so both corners match and only the middle, at offset 0.5,
            // differs.
            var brandingBorder = new Border
            {
                ClipToBounds = true,
                Background = CreateLinearGradient(
                    new RelativePoint(0, 0, RelativeUnit.Relative),
                    new RelativePoint(1, 1, RelativeUnit.Relative),
                    new GradientStop(Color.FromUInt32(0xFF0D1117), 0d),
                    new GradientStop(Color.FromUInt32(0xFF161B22), 0.5),
                    new GradientStop(Color.FromUInt32(0xFF0D1117), 1d)),
            };
            Grid.SetColumn(brandingBorder, 0);

            // "*,Auto" gives the footer row only its measured height; the hero row fills the rest,
            // and the hero panel centres itself vertically within it.
            var brandingGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
            brandingBorder.Child = brandingGrid;

            var heroPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Spacing = 24,
                Margin = new Thickness(24),
            };
            Grid.SetRow(heroPanel, 0);
            brandingGrid.Children.Add(heroPanel);

            // A 90-pixel tile with a 20-pixel radius and a diagonal two-stop gradient behind a
            // fixed-colour icon.
            heroPanel.Children.Add(new Border
            {
                Width = 90,
                Height = 90,
                CornerRadius = new CornerRadius(20),
                HorizontalAlignment = HorizontalAlignment.Center,
                Background = CreateLinearGradient(
                    new RelativePoint(0, 0, RelativeUnit.Relative),
                    new RelativePoint(1, 1, RelativeUnit.Relative),
                    new GradientStop(Color.FromUInt32(0xFF2563EB), 0d),
                    new GradientStop(Color.FromUInt32(0xFF7C3AED), 1d)),
                Child = new SymbolIcon
                {
                    Symbol = (Symbol)263,
                    FontSize = 44,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                },
            });

            var titlePanel = new StackPanel
            {
                Spacing = 4,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            heroPanel.Children.Add(titlePanel);

            // Two text runs sit side by side with no spacing, so they read as one word in two
            // weights and colours.
            var namePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            titlePanel.Children.Add(namePanel);

            namePanel.Children.Add(new TextBlock
            {
                Text = "Open",
                FontSize = 36,
                FontWeight = FontWeight.Light,
                Foreground = new ImmutableSolidColorBrush(0xFF22C55E),
            });
            namePanel.Children.Add(new TextBlock
            {
                Text = "Ledger",
                FontSize = 36,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFF3B82F6),
            });

            titlePanel.Children.Add(new TextBlock
            {
                Text = "AI-Native Personal Finance",
                FontSize = 13,
                FontWeight = FontWeight.Light,
                Foreground = new ImmutableSolidColorBrush(0xFF6B7280),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
            });

            // A 60 by 2 rule. Its corner radius of 1 is half its height, which rounds both ends.
            // Its gradient runs left to right along the vertical middle.
            heroPanel.Children.Add(new Border
            {
                Width = 60,
                Height = 2,
                CornerRadius = new CornerRadius(1),
                HorizontalAlignment = HorizontalAlignment.Center,
                Background = CreateLinearGradient(
                    new RelativePoint(0, 0.5, RelativeUnit.Relative),
                    new RelativePoint(1, 0.5, RelativeUnit.Relative),
                    new GradientStop(Color.FromUInt32(0xFF22C55E), 0d),
                    new GradientStop(Color.FromUInt32(0xFF3B82F6), 1d)),
            });

            // LetterSpacing of 2 widens the gaps between characters of the slogan.
            heroPanel.Children.Add(new TextBlock
            {
                Text = "Secure. Smart. Simple.",
                FontSize = 14,
                FontWeight = FontWeight.Medium,
                Foreground = new ImmutableSolidColorBrush(0xFF9CA3AF),
                HorizontalAlignment = HorizontalAlignment.Center,
                LetterSpacing = 2,
            });

            // The bottom margin of 20 keeps the footer off the card's lower edge.
            var footerPanel = new StackPanel
            {
                Spacing = 4,
                Margin = new Thickness(0, 0, 0, 20),
            };
            Grid.SetRow(footerPanel, 1);
            brandingGrid.Children.Add(footerPanel);

            footerPanel.Children.Add(new TextBlock
            {
                Text = "ValsaLin, LLC",
                FontSize = 10,
                Foreground = new ImmutableSolidColorBrush(0xFF4B5563),
                HorizontalAlignment = HorizontalAlignment.Center,
            });
            footerPanel.Children.Add(new TextBlock
            {
                Text = "Proprietary Software",
                FontSize = 10,
                Foreground = new ImmutableSolidColorBrush(0xFF374151),
                HorizontalAlignment = HorizontalAlignment.Center,
            });

            return brandingBorder;
        }

        /// <summary>
        /// Builds column 1, a vertically scrolling stack whose top-to-bottom order follows the Add
        /// calls: get-started buttons, sample-data callout, recent files, auto-open check box,
        /// theme picker and error panel, with 1-pixel rules at two points. It is an instance method
        /// because it calls CreateRecentFilesPanel, the only other panel builder here that is not
        /// static.
        /// </summary>
        private Control CreateActionsPanel(NameScope nameScope)
        {
            // With horizontal scrolling disabled, the stack is measured against the viewport width
            // and only vertical overflow scrolls.
            var scrollViewer = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            Grid.SetColumn(scrollViewer, 1);

            var panel = new StackPanel
            {
                Margin = new Thickness(32, 28, 32, 24),
                Spacing = 20,
                MinWidth = 420,
            };
            scrollViewer.Content = panel;

            // Get started actions
            var getStartedPanel = new StackPanel { Spacing = 12 };
            panel.Children.Add(getStartedPanel);

            var getStartedHeader = new TextBlock
            {
                Text = "Get Started",
                FontSize = 16,
                FontWeight = FontWeight.SemiBold,
            };
            BindResource(getStartedHeader, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            getStartedPanel.Children.Add(getStartedHeader);

            // Each call passes a command binding path, a resource key for the icon tile's
            // background, an icon, a foreground key and two fixed strings. Each tile key is paired
            // with the matching stronger brush for its icon.
            getStartedPanel.Children.Add(CreateActionButton(
                "CreateNewFileCommand", "PrimaryLightBrush", (Symbol)900, "PrimaryBrush",
                "Create New File", "Start fresh with a new data file"));
            getStartedPanel.Children.Add(CreateActionButton(
                "OpenExistingFileCommand", "PrimaryLightBrush", (Symbol)355, "PrimaryBrush",
                "Open Existing File", "Browse for a file on your computer"));
            getStartedPanel.Children.Add(CreateActionButton(
                "RestoreFromBackupCommand", "WarningLightBrush", (Symbol)1299, "WarningBrush",
                "Restore from Backup", "Recover data from a backup file"));
            getStartedPanel.Children.Add(CreateActionButton(
                "MigrateDatabaseCommand", "AccentLightBrush", (Symbol)1855, "AccentPrimaryBrush",
                "Migrate Database", "Copy SQLite data to SQL Server or PostgreSQL"));

            // Kept in a variable because, unlike the four buttons above it, its visibility is
            // bound to ShowConnectToDatabase.
            var connectButton = CreateActionButton(
                "ConnectToDatabaseCommand", "AccentLightBrush", (Symbol)1668, "AccentPrimaryBrush",
                "Connect to Database", "Open an existing SQL Server or PostgreSQL database");
            connectButton.Bind(Visual.IsVisibleProperty, new Binding("ShowConnectToDatabase"));
            getStartedPanel.Children.Add(connectButton);

            panel.Children.Add(CreateSampleDataButton(nameScope));
            panel.Children.Add(CreateSeparator());
            panel.Children.Add(CreateRecentFilesPanel());
            panel.Children.Add(CreateSeparator());

            var autoOpenCheckBox = new CheckBox
            {
                Content = "Open last file automatically on startup",
                FontSize = 13,
            };
            // ToggleButton.IsChecked binds two-way by default, so ticking the box writes
            // OpenLastFileOnStartup back to the data context.
            autoOpenCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("OpenLastFileOnStartup"));
            // Foreground is set through TemplatedControl's property, which the check box's
            // template uses for its label text.
            BindResource(autoOpenCheckBox, TemplatedControl.ForegroundProperty, "TextSecondaryBrush");
            panel.Children.Add(autoOpenCheckBox);

            panel.Children.Add(CreateThemePanel());
            panel.Children.Add(CreateErrorPanel());

            return scrollViewer;
        }

        /// <summary>
        /// Builds one action button: a 40-pixel rounded icon tile in an Auto column, with a title
        /// and description stacked in the star column. Its look comes from the "action-button"
        /// styles in AddStyles. The command is a binding path evaluated against the inherited
        /// DataContext, so a wrong path leaves the button with no command instead of throwing.
        /// </summary>
        private static Button CreateActionButton(
            string commandPath,
            string iconBackgroundKey,
            Symbol symbol,
            string iconForegroundKey,
            string title,
            string description)
        {
            var button = new Button();
            button.Classes.Add("action-button");
            button.Bind(Button.CommandProperty, new Binding(commandPath));

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            button.Content = grid;

            var iconBorder = new Border
            {
                Width = 40,
                Height = 40,
                CornerRadius = new CornerRadius(8),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The tile and icon colours are bound by key against each element itself. They resolve
            // once the button sits in the tree and follow later theme changes.
            BindResource(iconBorder, Border.BackgroundProperty, iconBackgroundKey);
            grid.Children.Add(iconBorder);

            var icon = new SymbolIcon
            {
                Symbol = symbol,
                FontSize = 20,
            };
            BindResource(icon, FAIconElement.ForegroundProperty, iconForegroundKey);
            iconBorder.Child = icon;

            var textPanel = new StackPanel
            {
                Margin = new Thickness(14, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2,
            };
            Grid.SetColumn(textPanel, 1);
            grid.Children.Add(textPanel);

            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
            };
            BindResource(titleText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            textPanel.Children.Add(titleText);

            var descriptionText = new TextBlock
            {
                Text = description,
                FontSize = 12,
            };
            BindResource(descriptionText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            textPanel.Children.Add(descriptionText);

            return button;
        }

        /// <summary>
        /// Builds the larger sample-data entry: a button with no background, border or padding of
        /// its own, hosting the "SampleCallout" border that draws everything visible. The callout
        /// and its icon tile use gradients whose colours come from theme resources through
        /// CreateResourceGradient, and clicking runs OpenSampleCommand.
        /// </summary>
        private static Control CreateSampleDataButton(NameScope nameScope)
        {
            // An alpha byte of 0x00 makes the background transparent. With zero padding and border
            // and Stretch content alignment, the callout fills the button, so its 10-pixel rounded
            // shape is the visible clickable area.
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(0),
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(10),
                Cursor = new Cursor(StandardCursorType.Hand),
            };
            button.Bind(Button.CommandProperty, new Binding("OpenSampleCommand"));

            var sampleCallout = new Border
            {
                Name = "SampleCallout",
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(18, 16, 18, 16),
                BorderThickness = new Thickness(1),
            };
            BindResource(sampleCallout, Border.BorderBrushProperty, "AccentSecondaryBrush");
            // Registered in the shared scope so the view can find the callout by name. The
            // pointer-over style in AddStyles matches on the Name property set above.
            nameScope.Register("SampleCallout", sampleCallout);
            // The callout is the resource host, so both keys are looked up from its place in the
            // tree. They must name Color resources, not brushes, because they feed
            // GradientStop.ColorProperty.
            sampleCallout.Background = CreateResourceGradient(sampleCallout, "AccentSecondaryMuted", "AccentPrimaryMuted");
            button.Content = sampleCallout;

            // Three columns: the icon tile, the text taking the remaining width, and the chevron
            // icon at the end.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            sampleCallout.Child = grid;

            var iconBorder = new Border
            {
                Width = 48,
                Height = 48,
                CornerRadius = new CornerRadius(12),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The host is the callout rather than the tile, so both gradients resolve their keys
            // from the same place in the tree.
            iconBorder.Background = CreateResourceGradient(sampleCallout, "AccentSecondary", "AccentPrimary");
            iconBorder.Child = new SymbolIcon
            {
                Symbol = (Symbol)486,
                FontSize = 24,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            };
            grid.Children.Add(iconBorder);

            var textPanel = new StackPanel
            {
                Margin = new Thickness(16, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2,
            };
            Grid.SetColumn(textPanel, 1);
            grid.Children.Add(textPanel);

            var headerPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            textPanel.Children.Add(headerPanel);

            var titleText = new TextBlock
            {
                Text = "Explore Sample Data",
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
            };
            BindResource(titleText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            headerPanel.Children.Add(titleText);

            // A small fixed-text badge whose background follows AccentSecondaryBrush, the same key
            // used by the callout border and the chevron.
            var badge = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = "NEW",
                    FontSize = 9,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                },
            };
            BindResource(badge, Border.BackgroundProperty, "AccentSecondaryBrush");
            headerPanel.Children.Add(badge);

            // Wrapping lets the long description grow downward inside the star column instead of
            // pushing the chevron column out.
            var descriptionText = new TextBlock
            {
                Text = "Try ValsaLin with 18 months of realistic financial data — accounts, transactions, invoices, budgets, and more",
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
            };
            BindResource(descriptionText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            textPanel.Children.Add(descriptionText);

            var chevron = new SymbolIcon
            {
                Symbol = (Symbol)85,
                FontSize = 18,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
            };
            Grid.SetColumn(chevron, 2);
            BindResource(chevron, FAIconElement.ForegroundProperty, "AccentSecondaryBrush");
            grid.Children.Add(chevron);

            return button;
        }

        /// <summary>
        /// Builds the recent-files section: a header row with a "Clear All" link, an empty-state
        /// box, and an ItemsControl over RecentFiles. Which body shows depends only on the
        /// HasRecentFiles and ShowNoRecentFilesMessage flags; the list's item count is not
        /// consulted.
        /// </summary>
        private Control CreateRecentFilesPanel()
        {
            var recentPanel = new StackPanel { Spacing = 12 };

            var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            recentPanel.Children.Add(headerGrid);

            var headerText = new TextBlock
            {
                Text = "Recent Files",
                FontSize = 16,
                FontWeight = FontWeight.SemiBold,
            };
            BindResource(headerText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            headerGrid.Children.Add(headerText);

            // Zero padding and the "hyperlink" class make it sit like link text in the header's
            // Auto column, at the right end.
            var clearButton = new Button
            {
                Content = "Clear All",
                Padding = new Thickness(0),
                FontSize = 12,
            };
            Grid.SetColumn(clearButton, 1);
            clearButton.Bind(Button.CommandProperty, new Binding("ClearRecentFilesCommand"));
            // HasRecentFiles and ShowNoRecentFilesMessage should always be opposites. If both are true,
            // both the list and the empty-state box show. If both are false, neither shows.
            clearButton.Bind(Visual.IsVisibleProperty, new Binding("HasRecentFiles"));
            clearButton.Classes.Add("hyperlink");
            headerGrid.Children.Add(clearButton);

            var emptyBorder = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(24, 20, 24, 20),
            };
            emptyBorder.Bind(Visual.IsVisibleProperty, new Binding("ShowNoRecentFilesMessage"));
            BindResource(emptyBorder, Border.BackgroundProperty, "BackgroundElevatedBrush");
            recentPanel.Children.Add(emptyBorder);

            var emptyPanel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Spacing = 8,
            };
            emptyBorder.Child = emptyPanel;

            var emptyIcon = new SymbolIcon
            {
                Symbol = (Symbol)156,
                FontSize = 28,
            };
            BindResource(emptyIcon, FAIconElement.ForegroundProperty, "TextTertiaryBrush");
            emptyPanel.Children.Add(emptyIcon);

            var emptyText = new TextBlock
            {
                Text = "No recent files",
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            BindResource(emptyText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            emptyPanel.Children.Add(emptyText);

            var emptyHint = new TextBlock
            {
                Text = "Create or open a file to get started",
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            BindResource(emptyHint, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            emptyPanel.Children.Add(emptyHint);

            // Each item in RecentFiles is a RecentFileViewModel, shown as a RecentFileCard.
            var recentFilesList = new ItemsControl
            {
                ItemTemplate = RecentFileTemplate,
            };
            // The list renders its items with RecentFileTemplate. A bound collection that raises
            // change notifications updates the list without rebuilding the view.
            recentFilesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("RecentFiles"));
            recentFilesList.Bind(Visual.IsVisibleProperty, new Binding("HasRecentFiles"));
            recentPanel.Children.Add(recentFilesList);

            return recentPanel;
        }

        /// <summary>
        /// Builds a row of six swatch buttons, each sending its theme name to ChooseThemeCommand.
        /// The swatches use fixed colours rather than theme resources, so each one previews its own
        /// theme whatever theme is active.
        /// </summary>
        private static Control CreateThemePanel()
        {
            var themePanel = new StackPanel { Spacing = 8 };

            var themeHeader = new TextBlock
            {
                Text = "Theme",
                FontSize = 12,
                FontWeight = FontWeight.Medium,
            };
            BindResource(themeHeader, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            themePanel.Children.Add(themeHeader);

            var themeButtons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            themePanel.Children.Add(themeButtons);

            // The first argument is sent as CommandParameter to ChooseThemeCommand, so it must
            // match a theme name that command accepts. The second argument is only the tooltip
            // text.
            themeButtons.Children.Add(CreateThemeButton("Light", "Light",
                new ImmutableSolidColorBrush(0xFFFFFFFF), new ImmutableSolidColorBrush(0xFFD0D7DE)));
            themeButtons.Children.Add(CreateThemeButton("Dark", "Dark",
                new ImmutableSolidColorBrush(0xFF0D1117), new ImmutableSolidColorBrush(0xFF30363D)));
            themeButtons.Children.Add(CreateThemeButton("Black", "Black",
                new ImmutableSolidColorBrush(0xFF000000), new ImmutableSolidColorBrush(0xFF1B1F23)));
            themeButtons.Children.Add(CreateThemeButton("Sunset", "Sunset",
                new ImmutableSolidColorBrush(0xFF2D1B2E), new ImmutableSolidColorBrush(0xFF5B3A5E)));
            themeButtons.Children.Add(CreateThemeButton("Evening", "Evening",
                new ImmutableSolidColorBrush(0xFF1A1B2E), new ImmutableSolidColorBrush(0xFF2E3050)));
            // Two stops at the same offset of 0.5 make a hard edge instead of a blend. Along the
            // horizontal line from x 0 to x 1, the left half takes the first colour and the right
            // half the second, so one swatch shows both.
            themeButtons.Children.Add(CreateThemeButton("System", "System (match OS)",
                CreateLinearGradient(
                    new RelativePoint(0, 0, RelativeUnit.Relative),
                    new RelativePoint(1, 0, RelativeUnit.Relative),
                    new GradientStop(Color.FromUInt32(0xFFFFFFFF), 0.5),
                    new GradientStop(Color.FromUInt32(0xFF0D1117), 0.5)),
                new SolidColorBrush(Color.FromUInt32(0xFF30363D))));

            return themePanel;
        }

        /// <summary>
        /// Puts a 28 by 18 swatch inside a transparent button with padding 4, making the button 36
        /// by 26 plus its 1-pixel border, so 38 by 28. The command is bound by path while
        /// CommandParameter is a fixed string, so every button runs the same command with a
        /// different argument.
        /// </summary>
        private static Button CreateThemeButton(string theme, string toolTip, IBrush swatchBackground, IBrush swatchBorderBrush)
        {
            var button = new Button
            {
                CommandParameter = theme,
                Padding = new Thickness(4),
                CornerRadius = new CornerRadius(6),
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(1),
                Content = new Border
                {
                    Width = 28,
                    Height = 18,
                    CornerRadius = new CornerRadius(3),
                    Background = swatchBackground,
                    BorderBrush = swatchBorderBrush,
                    BorderThickness = new Thickness(1),
                },
            };
            button.Bind(Button.CommandProperty, new Binding("ChooseThemeCommand"));
            ToolTip.SetTip(button, toolTip);
            // Only the button's outer border follows the theme; the swatch colours come from the
            // arguments.
            BindResource(button, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");
            return button;
        }

        /// <summary>
        /// Builds the error box shown while HasError is true: a top-aligned icon and wrapped
        /// ErrorMessage text in the theme's error colours. Two property-change handlers call
        /// ShowMessage, so a message that appears, or changes while shown, is scrolled into view.
        /// </summary>
        private static Control CreateErrorPanel()
        {
            var errorBorder = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14),
            };
            errorBorder.Bind(Visual.IsVisibleProperty, new Binding("HasError"));
            BindResource(errorBorder, Border.BackgroundProperty, "ErrorBackgroundBrush");

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            errorBorder.Child = grid;

            // Top alignment plus a 2-pixel top margin keeps the icon level with the first line of
            // wrapped text instead of centring it on the whole block.
            var errorIcon = new SymbolIcon
            {
                Symbol = (Symbol)425,
                FontSize = 18,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 0, 0),
            };
            BindResource(errorIcon, FAIconElement.ForegroundProperty, "ErrorBrush");
            grid.Children.Add(errorIcon);

            var errorText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13,
                Margin = new Thickness(10, 0, 0, 0),
            };
            Grid.SetColumn(errorText, 1);
            errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
            BindResource(errorText, TextBlock.ForegroundProperty, "ErrorBrush");
            grid.Children.Add(errorText);

            // The panel sits at the foot of the scrolling column, below the recent files and the
            // theme picker, so a message shown after a click near the top (for example a missing
            // sample file) would be out of sight. Scroll it into view once it has been laid out.
            void ShowMessage()
            {
                // Skips the scroll when the panel is hidden, for example when HasError turns false
                // or the text changes while no error is shown.
                if (errorBorder.IsVisible)
                {
                    // Posting at Background priority defers the scroll until pending layout and
                    // render work has run. BringIntoView then sees the panel's new size and
                    // position.
                    Avalonia.Threading.Dispatcher.UIThread.Post(
                        () => errorBorder.BringIntoView(),
                        Avalonia.Threading.DispatcherPriority.Background);
                }
            }

            // Fires when the HasError binding flips visibility; the check in ShowMessage lets only
            // the change to visible scroll.
            errorBorder.PropertyChanged += (_, e) =>
            {
                if (e.Property == Visual.IsVisibleProperty)
                {
                    ShowMessage();
                }
            };
            // Covers a new message replacing an old one while the panel stays visible. IsVisible
            // does not change then, so the handler above would not fire.
            errorText.PropertyChanged += (_, e) =>
            {
                if (e.Property == TextBlock.TextProperty)
                {
                    ShowMessage();
                }
            };

            return errorBorder;
        }

        /// <summary>
        /// A 1-pixel rule with 4 pixels of space above and below. Each call returns a new Border
        /// because a control can have only one parent.
        /// </summary>
        private static Control CreateSeparator()
        {
            var separator = new Border
            {
                Height = 1,
                Margin = new Thickness(0, 4, 0, 4),
            };
            BindResource(separator, Border.BackgroundProperty, "BorderDefaultBrush");
            return separator;
        }

        /// <summary>
        /// Builds the overlay shown while IsLoading is true: a dimming layer over the card with two
        /// rotating rings around a centred icon, and a fixed caption below them.
        /// </summary>
        private static Control CreateLoadingOverlay()
        {
            var overlay = new Border { CornerRadius = new CornerRadius(12) };
            overlay.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
            BindResource(overlay, Border.BackgroundProperty, "DialogOverlayBrush");

            var panel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 20,
            };
            overlay.Child = panel;

            var spinnerGrid = new Grid
            {
                Width = 80,
                Height = 80,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            panel.Children.Add(spinnerGrid);

            // An 80-pixel circle, because a corner radius of 40 is half its size. The transparent
            // fill leaves only the 3-pixel border ring drawn.
            var outerRing = new Border
            {
                Width = 80,
                Height = 80,
                CornerRadius = new CornerRadius(40),
                BorderThickness = new Thickness(3),
                BorderBrush = new ImmutableSolidColorBrush(0xFF58A6FF),
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
            };
            // The class picks up the 2-second, 360-degree animation from AddStyles; the
            // RotateTransform set next is the transform that animation drives.
            outerRing.Classes.Add("spinner-outer");
            outerRing.RenderTransform = new RotateTransform();
            // The mask is opaque at the top-left and fully transparent by 70% of the diagonal, so
            // part of the ring fades away. The mask belongs to the ring's own rendering, so it
            // turns with the rotation.
            outerRing.OpacityMask = CreateLinearGradient(
                new RelativePoint(0, 0, RelativeUnit.Relative),
                new RelativePoint(1, 1, RelativeUnit.Relative),
                new GradientStop(Color.FromUInt32(0xFF000000), 0d),
                new GradientStop(Color.FromUInt32(0x00000000), 0.7));
            spinnerGrid.Children.Add(outerRing);

            // A 55-pixel circle with radius 27.5, half of 55, centred inside the 80-pixel grid.
            var innerRing = new Border
            {
                Width = 55,
                Height = 55,
                CornerRadius = new CornerRadius(27.5),
                BorderThickness = new Thickness(2),
                BorderBrush = new ImmutableSolidColorBrush(0xFF7EE787),
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
                Opacity = 0.8,
            };
            innerRing.Classes.Add("spinner-inner");
            innerRing.RenderTransform = new RotateTransform();
            // This mask runs along the opposite diagonal from the outer ring's, top-right to
            // bottom-left, and is fully transparent by 60%.
            innerRing.OpacityMask = CreateLinearGradient(
                new RelativePoint(1, 0, RelativeUnit.Relative),
                new RelativePoint(0, 1, RelativeUnit.Relative),
                new GradientStop(Color.FromUInt32(0xFF000000), 0d),
                new GradientStop(Color.FromUInt32(0x00000000), 0.6));
            spinnerGrid.Children.Add(innerRing);

            spinnerGrid.Children.Add(new SymbolIcon
            {
                Symbol = (Symbol)118,
                FontSize = 22,
                Foreground = new ImmutableSolidColorBrush(0xFF58A6FF),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            });

            panel.Children.Add(new TextBlock
            {
                Text = "Opening file...",
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                FontSize = 14,
                FontWeight = FontWeight.Medium,
                HorizontalAlignment = HorizontalAlignment.Center,
            });

            return overlay;
        }

        /// <summary>
        /// Builds the overlay shown while ShowWizard is true. Its ContentControl takes
        /// NewFileWizardViewModel as content, so what appears inside depends on the data template
        /// that matches that object's type.
        /// </summary>
        private static Control CreateDialogOverlay()
        {
            var overlay = new Border { CornerRadius = new CornerRadius(12) };
            overlay.Bind(Visual.IsVisibleProperty, new Binding("ShowWizard"));
            BindResource(overlay, Border.BackgroundProperty, "DialogOverlayBrush");

            // The limits keep the dialog between 800 and 1000 pixels wide and between 750 and 1000
            // tall. With a 20-pixel margin on each side, the overlay needs at least 840 by 790 to
            // hold it at minimum size.
            var dialogBorder = new Border
            {
                CornerRadius = new CornerRadius(12),
                MinWidth = 800,
                MaxWidth = 1000,
                MinHeight = 750,
                MaxHeight = 1000,
                Margin = new Thickness(20),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            };
            BindResource(dialogBorder, Border.BackgroundProperty, "BackgroundPrimaryBrush");
            overlay.Child = dialogBorder;

            var dialogContent = new ContentControl();
            dialogContent.Bind(ContentControl.ContentProperty, new Binding("NewFileWizardViewModel"));
            dialogBorder.Child = dialogContent;

            return overlay;
        }

        /// <summary>
        /// Adds the stops to a new brush in the order given. Offsets are not sorted or checked, and
        /// with no stops the brush has an empty stop list.
        /// </summary>
        private static LinearGradientBrush CreateLinearGradient(RelativePoint startPoint, RelativePoint endPoint, params GradientStop[] stops)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = startPoint,
                EndPoint = endPoint,
            };
            foreach (var stop in stops)
            {
                brush.GradientStops.Add(stop);
            }
            return brush;
        }

        /// <summary>
        /// GradientStop is an AvaloniaObject but not a StyledElement, so it cannot look up
        /// resources itself; the host does the lookup and each stop's Color follows its resource.
        /// Offsets 0 and 1, with points (0,0) and (1,1), give a diagonal from top-left to
        /// bottom-right.
        /// </summary>
        private static LinearGradientBrush CreateResourceGradient(IResourceHost host, string startColorKey, string endColorKey)
        {
            var startStop = new GradientStop { Offset = 0d };
            BindResource(startStop, GradientStop.ColorProperty, host, startColorKey);

            var endStop = new GradientStop { Offset = 1d };
            BindResource(endStop, GradientStop.ColorProperty, host, endColorKey);

            return CreateLinearGradient(
                new RelativePoint(0, 0, RelativeUnit.Relative),
                new RelativePoint(1, 1, RelativeUnit.Relative),
                startStop,
                endStop);
        }

        /// <summary>
        /// Shorthand for elements that can find resources themselves: the target doubles as the
        /// host, so the lookup starts at the target's place in the logical tree.
        /// </summary>
        private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
        {
            BindResource(target, property, target, key);
        }

        /// <summary>
        /// GetResourceObservable yields the current value for the key and a new one whenever that
        /// resource changes, for example on a theme switch. The bound property follows the active
        /// theme without rebuilding the tree.
        /// </summary>
        private static void BindResource(AvaloniaObject target, AvaloniaProperty property, IResourceHost host, string key)
        {
            target.Bind(property, host.GetResourceObservable(key));
        }
    }
}
