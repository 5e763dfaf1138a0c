/*
 * Builds the visual tree for one pending-transaction row in code: a rounded Border holding a
 * four-column Grid whose column 1 stacks several mutually hidden chips (split badge, transfer
 * chip, AI suggestion chip, category name) between a review marker and the category-source badges
 * and AI suggest button. Text, visibility and tooltips come from compiled bindings on the row's
 * own data context (ItemBinding) or on the BankingCenterViewModel of the enclosing UserControl
 * (ViewModelBinding). Several visibilities AND a few flags together through All, so normally only
 * one chip occupies column 1. Pointer and click events are wired to handlers on the root
 * BankingCenterView taken from the service provider, which is also handed to Build_22 for each
 * split tooltip line. Most brushes are dynamic theme resources, so they follow theme changes; the
 * static helpers at the end build the repeated bindings and small controls.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using CompiledAvaloniaXaml;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Transactions;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using ProgressRing = FluentAvalonia.UI.Controls.ProgressRing;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    private partial class XamlClosure_35
    {
        /// <summary>
        /// Returns the row's root Border as object, for use as a data template body; each call
        /// builds a fresh, independent tree, so every row gets its own controls, tooltip content
        /// and event subscriptions.
        /// </summary>
        public static object Build_21(IServiceProvider serviceProvider)
        {
            // The provider must offer an IRootObjectProvider whose RootObject is a
            // BankingCenterView; if the service is absent the null-forgiving cast lets the next
            // line throw, and any other root type makes the cast throw InvalidCastException.
            var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!;
            // The view is used only to reach its event handlers for the suggestion text and its
            // dismiss button.
            var view = (BankingCenterView)rootProvider.RootObject;

            // Row container, highlighted while the transaction has no category.
            var root = new Border
            {
                CornerRadius = new CornerRadius(3),
                Margin = new Thickness(1, 2, 1, 2),
                Padding = new Thickness(0)
            };
            // The "uncategorized" class is added while the bound value is true and removed when it
            // turns false, which switches the style below on and off for this row.
            root.BindClass("uncategorized", ItemBinding(XamlIlHelpers.anhv()), null);

            // Added to the row's own Styles, so the selector only reaches Borders inside this row;
            // the root is the only one that carries the class.
            var uncategorizedStyle = new Style(x => x.OfType<Border>().Class("uncategorized"));
            uncategorizedStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush")));
            uncategorizedStyle.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")));
            uncategorizedStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
            root.Styles.Add(uncategorizedStyle);

            // Column 0 holds the review marker, column 1 (the star column) the overlapping chips,
            // column 2 the source badges and column 3 the AI suggest button.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                Margin = new Thickness(0)
            };
            root.Child = grid;

            // Review marker
            var reviewIcon = Icon((Symbol)314, 12, "SemanticWarningBrush");
            // Column 0 of the row grid; the header captions below go into a different grid inside
            // the tooltip.
            Grid.SetColumn(reviewIcon, 0);
            reviewIcon.Bind(Visual.IsVisibleProperty, ItemBinding(XamlIlHelpers.anhy()));
            ToolTip.SetTip(reviewIcon, "Needs manual review - no confident category suggestion");
            reviewIcon.Margin = new Thickness(0, 0, 3, 0);
            grid.Children.Add(reviewIcon);

            // Split badge with split details tooltip
            var categoryHeader = Caption("Category", 11, "TextSecondaryBrush", FontWeight.SemiBold);
            // These column numbers refer to the tooltip's "*,Auto,*" header grid, not to the row
            // grid.
            Grid.SetColumn(categoryHeader, 0);
            var amountHeader = Caption("Amount", 11, "TextSecondaryBrush", FontWeight.SemiBold);
            Grid.SetColumn(amountHeader, 1);
            amountHeader.Margin = new Thickness(16, 0, 16, 0);
            amountHeader.HorizontalAlignment = HorizontalAlignment.Right;
            var memoHeader = Caption("Memo", 11, "TextSecondaryBrush", FontWeight.SemiBold);
            Grid.SetColumn(memoHeader, 2);
            memoHeader.Margin = new Thickness(8, 0, 0, 0);

            var separator = new Border { BorderThickness = new Thickness(0, 1, 0, 0) };
            BindResource(separator, Border.BorderBrushProperty, "BorderDefaultBrush");

            // The template ignores its arguments and builds each split line through Build_22 with
            // the same service provider, so every line can reach the same root view.
            var splitItems = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<SplitTooltipItem>((_, _) => (Control)Build_22(serviceProvider))
            };
            splitItems.Bind(ItemsControl.ItemsSourceProperty, ItemBinding(XamlIlHelpers.anif()));

            // The tooltip panel keeps its width between 320 and 500 regardless of how many split
            // lines it holds.
            var splitDetails = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12),
                MinWidth = 320,
                MaxWidth = 500,
                Child = new StackPanel
                {
                    Spacing = 8,
                    Children =
                    {
                        Caption("Split Details", 13, "TextPrimaryBrush", FontWeight.SemiBold),
                        separator,
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
                            Children = { categoryHeader, amountHeader, memoHeader }
                        },
                        splitItems
                    }
                }
            };
            BindResource(splitDetails, Border.BackgroundProperty, "BackgroundSecondaryBrush");
            BindResource(splitDetails, Border.BorderBrushProperty, "BorderDefaultBrush");

            // A fixed ARGB brush rather than a theme resource, so the badge fill stays the same
            // when the theme changes; only its caption follows the theme.
            var splitBadge = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFF6366F1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(8, 2, 8, 2),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = Caption("Split", 11, "TextInverseBrush", FontWeight.SemiBold)
            };
            Grid.SetColumn(splitBadge, 1);
            // Shown only when the first flag is true and the second is false; for example true and
            // false shows the badge, while true and true hides it.
            splitBadge.Bind(Visual.IsVisibleProperty, All(
                ItemBinding(XamlIlHelpers.ania()),
                ItemBinding(XamlIlHelpers.anid(), negate: true)));
            // The tooltip content is a control instance built once for this row, not a template,
            // so it belongs to this one badge.
            ToolTip.SetTip(splitBadge, splitDetails);
            grid.Children.Add(splitBadge);

            // Transfer chip
            var transferName = new TextBlock
            {
                FontSize = 13,
                FontStyle = FontStyle.Italic,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Which of the transfer chip and the suggestion chip shows depends only on their own
            // visibility flags.
            transferName.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.anis()));
            BindResource(transferName, TextBlock.ForegroundProperty, "AccentSecondaryBrush");
            ToolTip.SetTip(transferName, "Transfer to/from linked account");

            var clearTransferButton = DismissButton();
            // Resolved against the view model; with FallbackValue null the Command is left null
            // instead of erroring when the ancestor's DataContext is missing or not a
            // BankingCenterViewModel.
            var clearTransferCommand = ViewModelBinding(XamlIlHelpers.aniu());
            clearTransferCommand.FallbackValue = null;
            clearTransferButton.Bind(Button.CommandProperty, clearTransferCommand);
            // A path-less Binding passes the row's DataContext itself as the command parameter, so
            // the command knows which row to clear.
            clearTransferButton.Bind(Button.CommandParameterProperty, new Binding());
            ToolTip.SetTip(clearTransferButton, "Clear transfer and assign a category instead");

            var transferPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 4, 0),
                Children = { transferName, clearTransferButton }
            };
            Grid.SetColumn(transferPanel, 1);
            transferPanel.Bind(Visual.IsVisibleProperty, ItemBinding(XamlIlHelpers.aniq()));
            grid.Children.Add(transferPanel);

            // Suggested category chip
            var suggestionText = new TextBlock
            {
                FontSize = 13,
                FontStyle = FontStyle.Italic,
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            // Unlike the compiled bindings elsewhere, this one resolves the property by name at
            // runtime against the row's DataContext.
            suggestionText.Bind(TextBlock.TextProperty, new Binding(nameof(PendingTransactionRowViewModel.AiSuggestedCategoryName)));
            BindResource(suggestionText, TextBlock.ForegroundProperty, "SemanticWarningBrush");
            // Handlers live on the view, not the view model, so this chip works through
            // code-behind rather than a command.
            suggestionText.PointerPressed += view.AiSuggestion_PointerPressed;

            // The "New" tag sits between the suggestion text and the dismiss button and has no
            // binding of its own; it shows whenever the suggestion panel does.
            var newBadge = new Border
            {
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(4, 1, 4, 1),
                Opacity = 0.8,
                Child = Caption("New", 9, "TextInverseBrush", FontWeight.SemiBold)
            };
            BindResource(newBadge, Border.BackgroundProperty, "SemanticWarningBrush");

            var dismissSuggestionButton = DismissButton();
            dismissSuggestionButton.Click += view.AiSuggestionDismiss_Click;
            ToolTip.SetTip(dismissSuggestionButton, "Dismiss suggestion and edit manually");

            var suggestionPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 4, 0),
                Children = { suggestionText, newBadge, dismissSuggestionButton }
            };
            Grid.SetColumn(suggestionPanel, 1);
            // This flag also appears negated in the category panel and the suggest button, so
            // showing the suggestion chip hides both.
            suggestionPanel.Bind(Visual.IsVisibleProperty, ItemBinding(XamlIlHelpers.aniw()));
            ToolTip.SetTip(suggestionPanel, "Click to edit category, or dismiss with ✕");
            grid.Children.Add(suggestionPanel);

            // Category name or placeholder
            var categoryName = new TextBlock
            {
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 4, 0),
                Padding = new Thickness(0, 2, 0, 2)
            };
            // The same row property feeds the text, the tooltip and both visibility tests, so the
            // name and the placeholder always change together.
            categoryName.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.anjb()));
            BindResource(categoryName, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            // A separate binding instance is made here because it carries its own converter; the
            // text binding above stays unconverted.
            var hasCategory = ItemBinding(XamlIlHelpers.anjb());
            hasCategory.Converter = StringConverters.IsNotNullOrEmpty;
            categoryName.Bind(Visual.IsVisibleProperty, hasCategory);
            categoryName.Bind(ToolTip.TipProperty, ItemBinding(XamlIlHelpers.anjb()));

            var categoryPlaceholder = Caption("Category...", 13, "TextSecondaryBrush");
            categoryPlaceholder.Opacity = 0.6;
            categoryPlaceholder.VerticalAlignment = VerticalAlignment.Center;
            categoryPlaceholder.Margin = new Thickness(4, 0, 4, 0);
            categoryPlaceholder.Padding = new Thickness(0, 2, 0, 2);
            // IsNullOrEmpty is the exact complement of the converter above, so for any value
            // exactly one of the name and the placeholder is visible.
            var lacksCategory = ItemBinding(XamlIlHelpers.anjb());
            lacksCategory.Converter = StringConverters.IsNullOrEmpty;
            categoryPlaceholder.Bind(Visual.IsVisibleProperty, lacksCategory);

            // A plain Panel overlays both children in the same cell; at most one of them is
            // visible.
            var categoryPanel = new Panel { Children = { categoryName, categoryPlaceholder } };
            Grid.SetColumn(categoryPanel, 1);
            // The category panel needs its first flag true and both the transfer and suggestion
            // flags false; for example, once the transfer flag turns true the transfer chip
            // replaces the category text in column 1.
            categoryPanel.Bind(Visual.IsVisibleProperty, All(
                ItemBinding(XamlIlHelpers.aniy()),
                ItemBinding(XamlIlHelpers.aniq(), negate: true),
                ItemBinding(XamlIlHelpers.aniw(), negate: true)));
            grid.Children.Add(categoryPanel);

            // Category source badges
            var ruleBadge = SourceBadge(XamlIlHelpers.anjd(), 0xFF3B82F6, (Symbol)135);
            // The rule badge takes its tooltip text from the row, while most other badges use a
            // fixed tooltip.
            ruleBadge.Bind(ToolTip.TipProperty, ItemBinding(XamlIlHelpers.anjf()));

            var exactPayeeBadge = SourceBadge(XamlIlHelpers.anjh(), 0xFF10B981, (Symbol)156);
            ToolTip.SetTip(exactPayeeBadge, "Category from exact payee match");

            var merchantBadge = SourceBadge(XamlIlHelpers.anjj(), 0xFF06B6D4, (Symbol)48);
            ToolTip.SetTip(merchantBadge, "Category from NSI merchant database");

            var recentTransactionBadge = SourceBadge(XamlIlHelpers.anjl(), 0xFF0891B2, (Symbol)90);
            ToolTip.SetTip(recentTransactionBadge, "Category from similar recent transaction");

            var similarPayeeBadge = SourceBadge(XamlIlHelpers.anjn(), 0xFFD97706, (Symbol)209);
            ToolTip.SetTip(similarPayeeBadge, "Category from similar payee");

            var aiBadge = SourceBadge(XamlIlHelpers.anjp(), 0xFF8B5CF6, (Symbol)1682);
            ToolTip.SetTip(aiBadge, "Category suggested by AI");

            var webResearchBadge = SourceBadge(XamlIlHelpers.anjr(), 0xFFEC4899, (Symbol)149);
            var webResearchTip = ItemBinding(XamlIlHelpers.anju());
            // The fallback text shows when the bound tooltip path cannot yield a value.
            webResearchTip.FallbackValue = "Category suggested by AI with web research";
            webResearchBadge.Bind(ToolTip.TipProperty, webResearchTip);

            var sourcePanel = new Panel
            {
                Margin = new Thickness(3, 0, 3, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    ruleBadge,
                    exactPayeeBadge,
                    merchantBadge,
                    recentTransactionBadge,
                    similarPayeeBadge,
                    aiBadge,
                    webResearchBadge
                }
            };
            Grid.SetColumn(sourcePanel, 2);
            grid.Children.Add(sourcePanel);

            // AI suggest button
            var suggestIcon = Icon((Symbol)1682, 12, "AccentPrimaryBrush");
            // The icon and the progress ring below use the same flag, one negated, so the button
            // shows either the icon or the spinning ring in the same 12 by 12 slot.
            suggestIcon.Bind(Visual.IsVisibleProperty, ItemBinding(XamlIlHelpers.anke(), negate: true));

            var suggestProgress = new ProgressRing
            {
                IsIndeterminate = true,
                Width = 12,
                Height = 12
            };
            suggestProgress.Bind(Visual.IsVisibleProperty, ItemBinding(XamlIlHelpers.anke()));

            // A zero-alpha brush, so the button draws no fill behind its icon.
            var suggestButton = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                Padding = new Thickness(3),
                Margin = new Thickness(2, 0, 0, 0),
                Content = new Panel
                {
                    Width = 12,
                    Height = 12,
                    Children = { suggestIcon, suggestProgress }
                }
            };
            Grid.SetColumn(suggestButton, 3);
            // Same pattern as the clear-transfer command: a null fallback, and the row itself as
            // the parameter.
            var suggestCommand = ViewModelBinding(XamlIlHelpers.anjw());
            suggestCommand.FallbackValue = null;
            suggestButton.Bind(Button.CommandProperty, suggestCommand);
            suggestButton.Bind(Button.CommandParameterProperty, new Binding());
            // IsEnabled comes from a row flag, so a single row can be disabled independently of
            // the other rows.
            suggestButton.Bind(InputElement.IsEnabledProperty, ItemBinding(XamlIlHelpers.anjy()));
            ToolTip.SetTip(suggestButton, "AI Suggest Category");
            // Visible only when the split, transfer and suggestion flags are all false and the
            // view-model flag is true; if any one of the four fails, the button is hidden.
            suggestButton.Bind(Visual.IsVisibleProperty, All(
                ItemBinding(XamlIlHelpers.ania(), negate: true),
                ItemBinding(XamlIlHelpers.aniq(), negate: true),
                ItemBinding(XamlIlHelpers.aniw(), negate: true),
                ViewModelBinding(XamlIlHelpers.ankb())));
            grid.Children.Add(suggestButton);

            return root;

            // Builds a compiled binding relative to the control's own DataContext, normally the
            // row item; with negate the path yields the boolean inverse of the property, which
            // lets one flag show one control and hide its counterpart.
            static CompiledBindingExtension ItemBinding(IPropertyInfo property, bool negate = false)
            {
                var builder = new CompiledBindingPathBuilder(1);
                if (negate)
                {
                    builder = builder.Not();
                }

                // The INPC accessor reads the property and re-evaluates when the source raises
                // PropertyChanged for it.
                return new CompiledBindingExtension(builder
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
            }

            // Walks up to the nearest UserControl ancestor, reads its DataContext, casts it to
            // BankingCenterViewModel and then reads the property; it resolves only once the row
            // sits under that control, and until then any fallback applies.
            static CompiledBindingExtension ViewModelBinding(IPropertyInfo property) =>
                new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                    .Ancestor(typeof(UserControl), 0)
                    .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<BankingCenterViewModel>()
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());

            // Combines the given bindings with BoolConverters.And, so the result is true only when
            // every input is true; for example (true, true, false) gives false.
            static MultiBinding All(params IBinding[] bindings)
            {
                var multiBinding = new MultiBinding { Converter = BoolConverters.And };
                foreach (var binding in bindings)
                {
                    multiBinding.Bindings.Add(binding);
                }

                return multiBinding;
            }

            // A dynamic resource lookup, so the property is re-resolved whenever the resource
            // behind the key changes, such as on a theme switch.
            static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey) =>
                target.Bind(property, new DynamicResourceExtension(resourceKey));

            // Leaves the font weight at its default when none is passed; the foreground always
            // comes from the given resource key.
            static TextBlock Caption(string text, double fontSize, string foregroundKey, FontWeight? fontWeight = null)
            {
                var caption = new TextBlock { Text = text, FontSize = fontSize };
                if (fontWeight is { } weight)
                {
                    caption.FontWeight = weight;
                }

                BindResource(caption, TextBlock.ForegroundProperty, foregroundKey);
                return caption;
            }

            // The icon's foreground follows the given theme resource, unlike the fixed fills of
            // the badges that wrap it.
            static SymbolIcon Icon(Symbol symbol, double fontSize, string foregroundKey)
            {
                var icon = new SymbolIcon { Symbol = symbol, FontSize = fontSize };
                BindResource(icon, FAIconElement.ForegroundProperty, foregroundKey);
                return icon;
            }

            static Button DismissButton()
            {
                // Zero minimum sizes and a small padding let the button shrink to the size of its
                // glyph.
                var button = new Button
                {
                    Padding = new Thickness(2),
                    MinWidth = 0,
                    MinHeight = 0,
                    VerticalAlignment = VerticalAlignment.Center,
                    Cursor = new Cursor(StandardCursorType.Hand),
                    Content = Caption("✕", 10, "TextSecondaryBrush")
                };
                // The "borderless" class is added so styles that target that class can apply to
                // these buttons.
                button.Classes.Add("borderless");
                return button;
            }

            // Makes a fixed-color badge with a themed icon, shown directly by the given row
            // property (never negated); callers set the tooltip afterwards.
            static Border SourceBadge(IPropertyInfo isVisible, uint color, Symbol symbol)
            {
                var badge = new Border
                {
                    Background = new ImmutableSolidColorBrush(color),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(3, 2, 3, 2),
                    Child = Icon(symbol, 11, "TextInverseBrush")
                };
                badge.Bind(Visual.IsVisibleProperty, ItemBinding(isVisible));
                return badge;
            }
        }
    }
}
