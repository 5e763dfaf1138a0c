/*
 * Builds one bordered card for a transaction item in the categorization dialog, with the item's
 * title and total cost on top and a row of categorization controls below. Item-level bindings
 * resolve against the card's data context, while the category list and the suggest command come
 * from the enclosing window's data context. Category text edits flow back to the item through a
 * two-way binding. The suggest button passes the item itself to the window's command and is
 * disabled while the item reports IsLoading.
 */
namespace RenlaRa.Desktop.Views.Banking
{
	using Avalonia;
	using Avalonia.Controls;
	using Avalonia.Data;
	using Avalonia.Layout;
	using Avalonia.Markup.Xaml;
	using Avalonia.Markup.Xaml.MarkupExtensions;
	using Avalonia.Media;
	using Avalonia.Media.Immutable;
	using FluentIcons.Avalonia.Fluent;
	using FluentIcons.Common;
	using System;

	public partial class CategorizationAssistantDialog : Window
	{
		private partial class XamlClosure_36
		{
			/// <summary>
			/// Returns the root Border; every other control built here is reached only through its
			/// child tree.
			/// </summary>
			public static object Build_2(IServiceProvider serviceProvider)
			{
				var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
				// The dialog is taken from the root-object provider so that the autocomplete's
				// selection event can be wired to a handler on that window instance.
				var dialog = (CategorizationAssistantDialog)rootProvider.RootObject;

				var border = new Border();
				// Brushes are dynamic resources, so they follow theme changes at runtime instead
				// of being fixed when the card is built.
				border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundPrimaryBrush"));
				border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush"));
				border.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
				border.CornerRadius = new CornerRadius(6.0, 6.0, 6.0, 6.0);
				border.Padding = new Thickness(16.0, 12.0, 16.0, 12.0);
				border.Margin = new Thickness(0.0, 0.0, 0.0, 8.0);

				var grid = new Grid();
				border.Child = grid;
				grid.RowDefinitions = new RowDefinitions("Auto,Auto");
				grid.ColumnDefinitions = new ColumnDefinitions("*,Auto");

				var titleText = new TextBlock();
				grid.Children.Add(titleText);
				// Bindings without a source or relative source, such as this one, resolve against
				// the item set as the card's data context.
				titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
				titleText.FontSize = 13.0;
				titleText.FontWeight = FontWeight.Medium;
				titleText.TextWrapping = TextWrapping.Wrap;
				titleText.MaxWidth = 420.0;
				titleText.VerticalAlignment = VerticalAlignment.Center;

				var amountText = new TextBlock();
				grid.Children.Add(amountText);
				Grid.SetColumn(amountText, 1);
				amountText.Bind(TextBlock.TextProperty, new Binding("TotalCost"));
				amountText.FontSize = 14.0;
				amountText.FontWeight = FontWeight.Bold;
				// The amount uses the error brush, so every total is styled like a cost or
				// outflow.
				amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));
				amountText.VerticalAlignment = VerticalAlignment.Center;
				amountText.HorizontalAlignment = HorizontalAlignment.Right;
				amountText.MinWidth = 70.0;

				var optionsGrid = new Grid();
				grid.Children.Add(optionsGrid);
				Grid.SetRow(optionsGrid, 1);
				// Spanning both columns lets the options row use the full card width beneath the
				// title and the amount.
				Grid.SetColumnSpan(optionsGrid, 2);
				optionsGrid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto");
				optionsGrid.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);

				var categoryLabel = new TextBlock();
				optionsGrid.Children.Add(categoryLabel);
				categoryLabel.Text = "Category";
				categoryLabel.FontSize = 11.0;
				categoryLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
				categoryLabel.VerticalAlignment = VerticalAlignment.Center;
				categoryLabel.Margin = new Thickness(0.0, 0.0, 8.0, 0.0);

				var categoryPanel = new StackPanel();
				optionsGrid.Children.Add(categoryPanel);
				Grid.SetColumn(categoryPanel, 1);
				categoryPanel.Orientation = Orientation.Horizontal;
				categoryPanel.Spacing = 6.0;

				var categoryBox = new AutoCompleteBox();
				categoryPanel.Children.Add(categoryBox);
				categoryBox.Width = 200.0;
				// The category names live on the window's data context rather than on the item, so
				// the binding walks up to the Window and prefixes the path with DataContext.
				categoryBox.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("DataContext.TransactionCategoryNames")
				{
					RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
				});
				// Typed or chosen text is written back to the item's CurrentCategory.
				categoryBox.Bind(AutoCompleteBox.TextProperty, new Binding("CurrentCategory") { Mode = BindingMode.TwoWay });
				// A case-sensitive substring match, with a minimum prefix of zero, lets the
				// dropdown list all names before anything is typed.
				categoryBox.FilterMode = AutoCompleteFilterMode.ContainsOrdinal;
				categoryBox.IsTextCompletionEnabled = false;
				categoryBox.Watermark = "Select category...";
				categoryBox.FontSize = 12.0;
				categoryBox.MinimumPrefixLength = 0;
				categoryBox.MaxDropDownHeight = 250.0;
				// The selection-changed handler lives on the dialog, which is why the dialog was
				// taken from the root-object provider above.
				categoryBox.SelectionChanged += dialog.CategoryAutoComplete_SelectionChanged;

				var suggestButton = new Button();
				categoryPanel.Children.Add(suggestButton);
				suggestButton.Bind(Button.CommandProperty, new Binding("DataContext.GetCategoryCommand")
				{
					RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
				});
				// An empty binding passes the card's own data context, the item, as the command
				// parameter, so the window-level command knows which item to categorize.
				suggestButton.Bind(Button.CommandParameterProperty, new Binding());
				suggestButton.Background = new ImmutableSolidColorBrush(16777215U);
				suggestButton.Padding = new Thickness(4.0, 4.0, 4.0, 4.0);
				suggestButton.VerticalAlignment = VerticalAlignment.Center;
				ToolTip.SetTip(suggestButton, "Ask AI to suggest a category");
				// Disabling the button while IsLoading is true keeps a second request from
				// starting before the current one has finished.
				suggestButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsLoading"));

				var iconPanel = new Panel();
				suggestButton.Content = iconPanel;

				var sparkleIcon = new SymbolIcon();
				iconPanel.Children.Add(sparkleIcon);
				sparkleIcon.Symbol = Symbol.Sparkle;
				sparkleIcon.FontSize = 14.0;
				sparkleIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("AIAccentBrush"));
				sparkleIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsLoading"));

				var loadingIcon = new SymbolIcon();
				iconPanel.Children.Add(loadingIcon);
				loadingIcon.Symbol = Symbol.ArrowCounterclockwise;
				loadingIcon.FontSize = 14.0;
				loadingIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("AIAccentBrush"));
				// The two icons are bound to opposite values of IsLoading, so exactly one is shown
				// at a time. The rotating class spins the loading icon.
				loadingIcon.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
				loadingIcon.Classes.Add("rotating");

				var promptPanel = new StackPanel();
				optionsGrid.Children.Add(promptPanel);
				// Column 2 holds no child, so its Auto width collapses to zero.
				Grid.SetColumn(promptPanel, 3);
				promptPanel.Orientation = Orientation.Horizontal;
				promptPanel.Spacing = 12.0;
				promptPanel.VerticalAlignment = VerticalAlignment.Center;
				promptPanel.Margin = new Thickness(16.0, 0.0, 0.0, 0.0);

				// Neither radio button sets a group name, so they are grouped by their shared
				// parent panel and checking one unchecks the other.
				var personalRadio = new RadioButton();
				promptPanel.Children.Add(personalRadio);
				personalRadio.Content = "Personal";
				personalRadio.Bind(RadioButton.IsCheckedProperty, new Binding("UsePersonalPrompt"));
				personalRadio.FontSize = 11.0;

				var businessRadio = new RadioButton();
				promptPanel.Children.Add(businessRadio);
				businessRadio.Content = "Business";
				businessRadio.Bind(RadioButton.IsCheckedProperty, new Binding("UseBusinessPrompt"));
				businessRadio.FontSize = 11.0;

				return border;
			}
		}
	}
}
