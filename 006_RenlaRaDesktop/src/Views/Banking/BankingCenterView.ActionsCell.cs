/*
 * Builds the right-aligned action-button cell for a transaction row entirely in code.
 * BuildActionsCell creates two button groups whose visibility is bound to properties of the row's
 * data, so the current state decides which group appears. CreateActionButton makes each button,
 * binding its command by name from the DataContext of the nearest enclosing UserControl and
 * passing the row's own DataContext as the parameter. Button colors come from named resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    private partial class TransactionRowTemplates
    {
        /// <summary>
        /// Only bindings are set up here, so visibility and commands resolve later against whatever
        /// DataContext each cell receives.
        /// </summary>
        public static object BuildActionsCell(System.IServiceProvider serviceProvider)
        {
            var root = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(8, 0, 8, 0)
            };

            var reviewActions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            // The "!" prefix negates each bound value before BoolConverters.And combines them. For
            // example, a null summary and IsIgnoredTab false give true AND true, so the review
            // group shows.
            reviewActions.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings =
                {
                    new Binding("!SelectedMatchGroupSummary"),
                    new Binding("!IsIgnoredTab")
                }
            });
            root.Children.Add(reviewActions);

            var acceptButton = CreateActionButton("Accept", "AcceptSelectedCommand", "AccentPrimaryBrush");
            acceptButton.Bind(Visual.IsVisibleProperty, new Binding("!HasMatch"));
            reviewActions.Children.Add(acceptButton);

            // Accept and Match run the same command; binding on HasMatch and its negation shows
            // exactly one of them, so only the label and color differ.
            var matchButton = CreateActionButton("Match", "AcceptSelectedCommand", "SemanticSuccessBrush");
            matchButton.Bind(Visual.IsVisibleProperty, new Binding("HasMatch"));
            reviewActions.Children.Add(matchButton);

            var excludeButton = CreateActionButton("Exclude", "ExcludeSelectedCommand", "SemanticErrorBrush");
            excludeButton.Margin = new Thickness(4, 0, 0, 0);
            ToolTip.SetTip(excludeButton, "Exclude this transaction");
            reviewActions.Children.Add(excludeButton);

            var excludedActions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            // Excluded actions show only when SelectedMatchGroupSummary is falsy and IsIgnoredTab is
            // true, so exactly one panel is visible for rows without a match group summary.
            excludedActions.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings =
                {
                    new Binding("!SelectedMatchGroupSummary"),
                    new Binding("IsIgnoredTab")
                }
            });
            root.Children.Add(excludedActions);

            var restoreButton = CreateActionButton("Restore", "RestoreSelectedCommand", "AccentPrimaryBrush");
            ToolTip.SetTip(restoreButton, "Restore to For Review");
            excludedActions.Children.Add(restoreButton);

            var deleteButton = CreateActionButton("Delete", "DeleteSelectedCommand", "SemanticErrorBrush");
            ToolTip.SetTip(deleteButton, "Permanently delete from database");
            excludedActions.Children.Add(deleteButton);

            return root;
        }

        private static Button CreateActionButton(string content, string commandName, string backgroundKey)
        {
            var button = new Button
            {
                Content = content,
                FontSize = 12,
                Padding = new Thickness(8, 3, 8, 3)
            };
            // With commandName "AcceptSelectedCommand" the path becomes
            // "DataContext.AcceptSelectedCommand" on the ancestor UserControl, because the
            // commands live there rather than on the cell's DataContext. FallbackValue null leaves
            // the button without a command if the lookup fails.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                FallbackValue = null
            });
            // An empty Binding passes the cell's own DataContext, which tells the shared command
            // which row was clicked.
            button.Bind(Button.CommandParameterProperty, new Binding());
            // A resource observable updates the brush whenever the resource under backgroundKey
            // changes.
            button.Bind(TemplatedControl.BackgroundProperty, button.GetResourceObservable(backgroundKey));
            button.Bind(TemplatedControl.ForegroundProperty, button.GetResourceObservable("TextInverseBrush"));
            return button;
        }
    }
}
