/*
 * Builds the control tree for one account card in the reconciliation center entirely in code.
 * Build lays out a five-row grid inside a bordered card: header, due notices, current balance,
 * last-reconciliation details and action buttons. The small static helpers produce each repeated
 * piece. Text and flags bind to the card's inherited DataContext, which holds the account item.
 * Buttons take their commands from the DataContext of the nearest enclosing UserControl and pass
 * the item as the parameter. Colours, radii and fonts go through dynamic resource lookups rather
 * than fixed values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class ReconciliationCenterView : UserControl
{
    private partial class AccountCardBuilder
    {
        /// <summary>
        /// Each call returns a new, unshared card, and nothing in it binds until it is placed where
        /// it inherits an account item as DataContext. Every grid row is placed explicitly: 0
        /// header, 1 notices, 2 balance, 3 details, 4 actions.
        /// </summary>
        public static object Build(global::System.IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                Padding = new Thickness(20),
                Width = 320,
                Margin = new Thickness(0, 0, 16, 16),
            };
            // Dynamic resource bindings re-resolve when the resource changes, so the card follows
            // a theme switch without being rebuilt.
            BindResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
            BindResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
            BindResource(card, Border.CornerRadiusProperty, "RadiusLarge");

            // All rows are Auto, so a row whose only content is hidden (the notices, or buttons
            // bound invisible) collapses to zero height instead of leaving a gap.
            var layout = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto"),
            };
            card.Child = layout;

            // Header: account icon, name and description
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            };
            Grid.SetRow(header, 0);
            layout.Children.Add(header);

            var iconBadge = new Border
            {
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 12, 0),
            };
            Grid.SetColumn(iconBadge, 0);
            BindResource(iconBadge, Border.BackgroundProperty, "AccentPrimaryBrush");
            BindResource(iconBadge, Border.CornerRadiusProperty, "RadiusMedium");
            // The icon uses the inverse text brush because it sits on the accent-filled badge, not
            // on the card background.
            iconBadge.Child = CreateIcon((Symbol)1652, 20, "TextInverseBrush");
            header.Children.Add(iconBadge);

            var titlePanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(titlePanel, 1);
            header.Children.Add(titlePanel);

            var accountName = CreateText(15, "TextPrimaryBrush");
            accountName.FontWeight = FontWeight.SemiBold;
            // With the card fixed at 320 wide and 40 of that spent on padding, long account names
            // are cut with an ellipsis instead of wrapping and pushing the layout down.
            accountName.TextTrimming = TextTrimming.CharacterEllipsis;
            accountName.Bind(TextBlock.TextProperty, new Binding("AccountName"));
            titlePanel.Children.Add(accountName);

            var accountDescription = CreateText(12, "TextTertiaryBrush");
            accountDescription.Bind(TextBlock.TextProperty, new Binding("InstitutionName"));
            titlePanel.Children.Add(accountDescription);

            // Notices
            layout.Children.Add(CreateNotice("IsDueButNotOverdue", "SemanticWarningMutedBrush", "SemanticWarningBrush"));
            // Error-coloured notice, shown only while IsOverdue is true.
            layout.Children.Add(CreateNotice("IsOverdue", "SemanticErrorMutedBrush", "SemanticErrorBrush"));

            // Reconciled balance
            var balancePanel = new StackPanel
            {
                Margin = new Thickness(0, 16, 0, 0),
            };
            Grid.SetRow(balancePanel, 2);
            layout.Children.Add(balancePanel);

            // The label is a literal string while the value below is bound, so only the figure
            // changes per account.
            var balanceLabel = CreateText(11, "TextSecondaryBrush");
            balanceLabel.Text = "Current Balance";
            balancePanel.Children.Add(balanceLabel);

            var balanceValue = new TextBlock
            {
                FontSize = 20,
                FontWeight = FontWeight.SemiBold,
            };
            // The displayed text comes from the preformatted CurrentBalanceText. The colour is
            // derived separately from the raw CurrentBalance value.
            balanceValue.Bind(TextBlock.TextProperty, new Binding("CurrentBalanceText"));
            BindResource(balanceValue, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
            // A MultiBinding with a single child means BalanceColorConverter receives a
            // one-element list holding CurrentBalance and returns the foreground to use.
            balanceValue.Bind(TextBlock.ForegroundProperty, new MultiBinding
            {
                Converter = BalanceColorConverter.Instance,
                Bindings =
                {
                    new Binding("CurrentBalance"),
                },
            });
            balancePanel.Children.Add(balanceValue);

            // Last reconciliation details
            var detailsBorder = new Border
            {
                Margin = new Thickness(0, 16, 0, 0),
                Padding = new Thickness(12),
            };
            Grid.SetRow(detailsBorder, 3);
            BindResource(detailsBorder, Border.BackgroundProperty, "BackgroundTertiaryBrush");
            BindResource(detailsBorder, Border.CornerRadiusProperty, "RadiusSmall");
            layout.Children.Add(detailsBorder);

            // Two equal-width columns hold the first two details side by side. The third spans
            // both columns on the second row so longer transaction text has the full width.
            var details = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
            };
            detailsBorder.Child = details;

            var lastReconciled = CreateDetail("Last Reconciled", "LastReconciliationText", false);
            Grid.SetRow(lastReconciled, 0);
            Grid.SetColumn(lastReconciled, 0);
            details.Children.Add(lastReconciled);

            // Only the balance detail asks for the monospace font, matching the balance figure
            // above it.
            var lastBalance = CreateDetail("Last Balance", "LastBalanceText", true);
            Grid.SetRow(lastBalance, 0);
            Grid.SetColumn(lastBalance, 1);
            details.Children.Add(lastBalance);

            var lastTransaction = CreateDetail("Last Reconciled Transaction", "LastReconciledTransactionText", false);
            Grid.SetRow(lastTransaction, 1);
            Grid.SetColumn(lastTransaction, 0);
            Grid.SetColumnSpan(lastTransaction, 2);
            lastTransaction.Margin = new Thickness(0, 8, 0, 0);
            details.Children.Add(lastTransaction);

            // Actions
            var actions = new StackPanel
            {
                Margin = new Thickness(0, 16, 0, 0),
                Spacing = 8,
            };
            Grid.SetRow(actions, 4);
            layout.Children.Add(actions);

            // Resume and Reconcile bind to the same flag, one directly and one through the "!"
            // negation. For any value of HasInProgressReconciliation, exactly one of the two is
            // visible.
            var resumeButton = CreateActionButton("ResumeReconciliationCommand", new Thickness(12, 10, 12, 10));
            BindResource(resumeButton, Button.BackgroundProperty, "SemanticWarningMutedBrush");
            BindResource(resumeButton, Button.BorderBrushProperty, "SemanticWarningBrush");
            resumeButton.BorderThickness = new Thickness(1);
            BindResource(resumeButton, Button.CornerRadiusProperty, "RadiusMedium");
            resumeButton.Bind(Visual.IsVisibleProperty, new Binding("HasInProgressReconciliation"));
            var resumeText = CreateText(13, "SemanticWarningBrush");
            resumeText.Text = "Resume Reconciliation";
            resumeText.FontWeight = FontWeight.Medium;
            resumeButton.Content = CreateButtonContent(CreateIcon((Symbol)473, 14, "SemanticWarningBrush"), resumeText);
            actions.Children.Add(resumeButton);

            var reconcileButton = CreateActionButton("StartReconciliationCommand", new Thickness(12, 10, 12, 10));
            BindResource(reconcileButton, Button.BackgroundProperty, "AccentPrimaryBrush");
            BindResource(reconcileButton, Button.ForegroundProperty, "TextInverseBrush");
            BindResource(reconcileButton, Button.CornerRadiusProperty, "RadiusMedium");
            reconcileButton.Bind(Visual.IsVisibleProperty, new Binding("!HasInProgressReconciliation"));
            var reconcileText = new TextBlock
            {
                Text = "Reconcile",
                FontSize = 13,
                FontWeight = FontWeight.Medium,
            };
            // Passing null binds no foreground resource to this icon, unlike the other icons. It
            // keeps whatever foreground it gets by default or inheritance.
            reconcileButton.Content = CreateButtonContent(CreateIcon((Symbol)81, 14, null), reconcileText);
            actions.Children.Add(reconcileButton);

            var historyButton = CreateActionButton("ViewHistoryCommand", new Thickness(12, 8, 12, 8));
            // A transparent background leaves only the bound border visible, giving this button a
            // lighter look than the two above.
            historyButton.Background = Brushes.Transparent;
            BindResource(historyButton, Button.BorderBrushProperty, "BorderDefaultBrush");
            historyButton.BorderThickness = new Thickness(1);
            BindResource(historyButton, Button.CornerRadiusProperty, "RadiusMedium");
            // History is hidden while NeverReconciled is true, so an account with nothing to show
            // offers no history action.
            historyButton.Bind(Visual.IsVisibleProperty, new Binding("!NeverReconciled"));
            var historyText = CreateText(12, "TextSecondaryBrush");
            historyText.Text = "View History";
            historyButton.Content = CreateButtonContent(CreateIcon((Symbol)156, 14, "TextSecondaryBrush"), historyText);
            actions.Children.Add(historyButton);

            return card;
        }

        /// <summary>
        /// Produces a rounded banner placed in row 1, visible only while the bool at visibilityPath
        /// is true. The same foreground key colours both the icon and the message, and the message
        /// is bound to DueStatusText whatever the path.
        /// </summary>
        private static Border CreateNotice(string visibilityPath, string backgroundKey, string foregroundKey)
        {
            var notice = new Border
            {
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(8, 6, 8, 6),
            };
            Grid.SetRow(notice, 1);
            BindResource(notice, Border.CornerRadiusProperty, "RadiusSmall");
            BindResource(notice, Border.BackgroundProperty, backgroundKey);
            notice.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            content.Children.Add(CreateIcon((Symbol)90, 12, foregroundKey));

            var message = CreateText(11, foregroundKey);
            message.FontWeight = FontWeight.SemiBold;
            message.Bind(TextBlock.TextProperty, new Binding("DueStatusText"));
            content.Children.Add(message);

            notice.Child = content;
            return notice;
        }

        /// <summary>
        /// Produces a caption over a bound value. The caption is literal text in the tertiary
        /// brush, and the value is bound from valuePath, optionally in the monospace font.
        /// </summary>
        private static StackPanel CreateDetail(string label, string valuePath, bool monospace)
        {
            var panel = new StackPanel();

            var caption = CreateText(10, "TextTertiaryBrush");
            caption.Text = label;
            panel.Children.Add(caption);

            var value = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.Medium,
            };
            value.Bind(TextBlock.TextProperty, new Binding(valuePath));
            if (monospace)
            {
                BindResource(value, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
            }
            BindResource(value, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            panel.Children.Add(value);

            return panel;
        }

        /// <summary>
        /// The card's own DataContext is the account item, which does not hold these commands, so
        /// the command is looked up on the nearest UserControl ancestor. For example,
        /// "ViewHistoryCommand" becomes the path "DataContext.ViewHistoryCommand" on that ancestor.
        /// </summary>
        private static Button CreateActionButton(string commandName, Thickness padding)
        {
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = padding,
            };
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl),
                },
            });
            // A Binding with no path yields the button's own DataContext, so the command receives
            // the account item of the card it was clicked on.
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        /// <summary>
        /// Icon first, then text, in a horizontal row with 8 units between them. This ordering is
        /// shared by all three action buttons.
        /// </summary>
        private static StackPanel CreateButtonContent(Control icon, Control text)
        {
            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            content.Children.Add(icon);
            content.Children.Add(text);
            return content;
        }

        private static SymbolIcon CreateIcon(Symbol symbol, double fontSize, string? foregroundKey)
        {
            var icon = new SymbolIcon
            {
                Symbol = symbol,
                FontSize = fontSize,
            };
            // A null key leaves the icon's foreground unbound. Any other key is bound through the
            // icon-element foreground property.
            if (foregroundKey != null)
            {
                BindResource(icon, global::FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, foregroundKey);
            }
            return icon;
        }

        /// <summary>
        /// Every text block made here gets only a size and a resource-bound foreground. Callers set
        /// weight, trimming, text or bindings afterwards.
        /// </summary>
        private static TextBlock CreateText(double fontSize, string foregroundKey)
        {
            var text = new TextBlock
            {
                FontSize = fontSize,
            };
            BindResource(text, TextBlock.ForegroundProperty, foregroundKey);
            return text;
        }

        /// <summary>
        /// Attaching a DynamicResourceExtension as a binding resolves the key by searching from the
        /// target up through its ancestors to the application resources. It updates the property
        /// whenever that resource changes, so the target must be in the tree before a value
        /// appears.
        /// </summary>
        private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            target.Bind(property, new DynamicResourceExtension(key));
        }
    }
}
