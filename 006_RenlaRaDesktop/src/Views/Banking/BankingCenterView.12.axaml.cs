/*
 * Builds a transaction row's category cell in code and wires view-wide keyboard handling for the
 * banking center. The cell is a Panel whose two children bind visibility to IsTransfer and its
 * negation, so a row shows either the linked-account label or the category box. Row fields bind to
 * the row's DataContext, while the clear command and the suggestion list climb to the enclosing
 * UserControl's view model. The category box gets its filter delegate on attach, closes its
 * drop-down on focus loss and repositions it on each key press.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Banking;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    public BankingCenterView()
    {
        InitializeComponent();
        // AddHandler lets key presses bubbling up from child controls reach OnKeyDown; by default
        // it is not called for events a child already marked handled.
        AddHandler(KeyDownEvent, OnKeyDown);
    }

    /// <summary>
    /// Builds the category cell of a transaction row. A transfer row shows the linked
    /// account and a button that clears the transfer. Any other row shows the category
    /// AutoCompleteBox.
    /// </summary>
    private Control BuildCategoryCell()
    {
        var root = new Panel();

        var transferPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 4, 0)
        };
        // Paired with the "!IsTransfer" binding on the category box further down, so the two
        // children swap rather than overlap.
        transferPanel.Bind(Visual.IsVisibleProperty, new Binding("IsTransfer"));
        root.Children.Add(transferPanel);

        var transferLabel = new TextBlock
        {
            FontSize = 13,
            FontStyle = FontStyle.Italic,
            VerticalAlignment = VerticalAlignment.Center
        };
        transferLabel.Bind(TextBlock.TextProperty, new Binding("TransferAccountName"));
        // The indexer with ! binds the brush to a dynamic resource, so it follows resource changes
        // such as a theme switch.
        transferLabel[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("AccentSecondaryBrush");
        ToolTip.SetTip(transferLabel, "Transfer to/from linked account");
        transferPanel.Children.Add(transferLabel);

        var clearTransferButton = new Button
        {
            Padding = new Thickness(2),
            MinWidth = 0,
            MinHeight = 0,
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        clearTransferButton.Classes.Add("borderless");
        // The row's DataContext is the transaction, so the command is looked up on the DataContext
        // of the nearest UserControl ancestor; if that fails, the null fallback leaves the button
        // with no command.
        clearTransferButton.Bind(Button.CommandProperty, new Binding("DataContext.ClearTransferCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            FallbackValue = null
        });
        // An empty Binding passes the row's own DataContext as the parameter, telling the command
        // which transaction to clear.
        clearTransferButton.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(clearTransferButton, "Clear transfer and assign a category instead");

        var clearGlyph = new TextBlock
        {
            Text = "✕",
            FontSize = 10
        };
        clearGlyph[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        clearTransferButton.Content = clearGlyph;
        transferPanel.Children.Add(clearTransferButton);

        // MinimumPrefixLength 0 allows suggestions with empty text, and ContainsOrdinal matches a
        // case-sensitive substring anywhere, so "Food" matches "Fast Food" but "food" does not.
        var categoryBox = new AutoCompleteBox
        {
            FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
            IsTextCompletionEnabled = false,
            Watermark = "Category...",
            FontSize = 13,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Padding = new Thickness(4, 2, 4, 2),
            MinHeight = 0,
            MinimumPrefixLength = 0,
            MaxDropDownHeight = 300
        };
        categoryBox.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("DataContext.CategorySuggestions")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // TwoWay writes typed or chosen text back to the row's CategoryName.
        categoryBox.Bind(AutoCompleteBox.TextProperty, new Binding("CategoryName") { Mode = BindingMode.TwoWay });
        categoryBox.Bind(Visual.IsVisibleProperty, new Binding("!IsTransfer"));
        categoryBox.AttachedToVisualTree += CategoryAutoComplete_Loaded;
        categoryBox.SelectionChanged += CategoryAutoComplete_SelectionChanged;
        categoryBox.LostFocus += CategoryAutoComplete_LostFocus;
        categoryBox.KeyDown += CategoryAutoComplete_KeyDown;
        root.Children.Add(categoryBox);

        return root;
    }

    /// <summary>
    /// Installs the category filter delegate on the transaction category AutoCompleteBox
    /// when it is attached while visible and shares the view's DataContext.
    /// </summary>
    public void CategoryAutoComplete_Loaded(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // IsVisible is false for transfer rows, so their hidden box gets no delegate; a box whose
        // DataContext differs from the view's is skipped too.
        if (sender is AutoCompleteBox box && box.IsVisible
            && ReferenceEquals(DataContext, box.DataContext)
            && DataContext is BankingCenterViewModel vm)
        {
            FormView.InstallCategoryFilterDelegate(box, vm.GetFilteredCategorySuggestions);
        }
    }

    private void CategoryAutoComplete_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Hide the drop-down once focus leaves the box, so it never lingers open.
        if (sender is AutoCompleteBox box)
            box.IsDropDownOpen = false;
    }

    /// <summary>
    /// Re-aligns the category drop-down on every key press in the box.
    /// </summary>
    private void CategoryAutoComplete_KeyDown(object? sender, KeyEventArgs e)
    {
        // The explicit cast throws if DataContext is some other non-null type; when it is null, ?.
        // skips the call.
        if (sender is AutoCompleteBox box)
        {
            ((BankingCenterViewModel?)DataContext)?.PositionCategoryDropDown(FormView.PopupPanel, box);
        }
    }

    /// <summary>
    /// View-wide keyboard handler. Escape closes the grid density menu; scroll keys
    /// scroll the active lists.
    /// </summary>
    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Events already consumed by a child stop here, so they do not also scroll the lists.
        if (e.Handled) return;

        // Escape is consumed only while the menu is open; otherwise it falls through to the scroll
        // mapping below.
        if (e.Key == Key.Escape && DataContext is BankingCenterViewModel vm && vm.GridDensityMenuOpen)
        {
            vm.CloseGridDensityMenu();
            e.Handled = true;
            return;
        }
        // The same delta goes to all three panels, and the event is marked handled only when the
        // key mapped to a scroll, so other keys keep routing.
        if (BankingCenterViewModel.TryGetScrollDelta(e.Key, e.KeyModifiers, out var dx, out var dy))
        {
            FormView.ScrollActiveList(dx, dy);
            OverviewPanel.ScrollActiveList(dx, dy);
            PayeesPanel.TryScroll(dx, dy);
            e.Handled = true;
        }
    }
}
