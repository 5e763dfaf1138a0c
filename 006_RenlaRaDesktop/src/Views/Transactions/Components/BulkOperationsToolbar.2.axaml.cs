/*
 * Builds the bulk-operations toolbar's whole visual tree in code. The root border fills a
 * four-column grid with four parts: a selection count, an "Include Splits" toggle, a centred row
 * of action buttons and dropdowns, and a status/usage/delete panel. Nearly every control takes its
 * text, visibility, enabled state and command from bindings with plain paths, which resolve
 * against the inherited DataContext. Resetting a category, payee or tags, and opening those
 * flyouts, go through handlers elsewhere in the class rather than commands. Theme colours are
 * attached as dynamic resources, so they follow later resource changes instead of being fixed when
 * the control is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.ViewModels.Transactions;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class BulkOperationsToolbar : UserControl
{
    /// <summary>
    /// Filled in by CreateActionsPanel during InitializeComponent; the null! only silences the
    /// nullable warning, so these stay null until InitializeComponent has run.
    /// </summary>
    internal DropDownButton SetCategoryDropDown = null!;
    internal DropDownButton SetPayeeDropDown = null!;
    internal DropDownButton SetTagsDropDown = null!;

    /// <summary>
    /// Builds the tree in a fixed order. The converter goes into this control's Resources, then the
    /// root border is set as Content. Each section factory then adds its control to the grid. The
    /// name scope is attached and completed only after CreateActionsPanel has registered the three
    /// dropdowns in it.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Resources.Add("HexToBrushConverter", CreateHexToBrushConverter());

        var root = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(16, 6, 16, 6),
            MinHeight = 62
        };
        BindResource(root, Border.BackgroundProperty, "AccentPrimaryMutedBrush");
        BindResource(root, Border.BorderBrushProperty, "AccentPrimaryBrush");
        root.Bind(Visual.IsVisibleProperty, new Binding("HasSelection"));
        Content = root;

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto") };
        root.Child = grid;

        grid.Children.Add(CreateSelectionSummary());
        grid.Children.Add(CreateIncludeSplitsToggle());
        grid.Children.Add(CreateActionsPanel(nameScope));
        grid.Children.Add(CreateStatusPanel());

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Returns a horizontal check icon plus text reading "&lt;count&gt; selected" for grid column
    /// 0.
    /// </summary>
    private static Control CreateSelectionSummary()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(panel, 0);

        var icon = CreateIcon(Symbol.CheckmarkCircle, 18);
        BindResource(icon, FAIconElement.ForegroundProperty, "AccentPrimaryBrush");
        panel.Children.Add(icon);

        var text = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(text, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        // Only this Run is bound, so the text is rebuilt from three inlines; for example,
        // SelectedCount 5 gives "5 selected".
        var countRun = new Run();
        countRun.Bind(Run.TextProperty, new Binding("SelectedCount"));
        text.Inlines!.Add(countRun);
        text.Inlines.Add(" ");
        text.Inlines.Add(new Run("selected"));
        panel.Children.Add(text);

        return panel;
    }

    /// <summary>
    /// Returns a ToggleButton in column 1 whose IsChecked follows IncludeSplits. It carries its own
    /// styles: an outlined transparent look normally, and an accent fill with white text and icon
    /// when checked.
    /// </summary>
    private static Control CreateIncludeSplitsToggle()
    {
        var toggle = new ToggleButton
        {
            Margin = new Thickness(16, 0, 0, 0),
            Padding = new Thickness(10, 6, 10, 6),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(toggle, 1);
        // With no Mode given, the binding uses IsChecked's default mode, so what the toggle writes
        // back depends on that property's registration, not on anything set here.
        toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IncludeSplits"));
        ToolTip.SetTip(toggle, "Include split transaction lines in bulk operations");

        // These styles are added to the toggle's own Styles, so the OfType<ToggleButton> selector
        // matches the toggle itself as well as its descendants.
        toggle.Styles.Add(new Style(x => x.OfType<ToggleButton>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4))
            }
        });
        // Added after the base style so that, while the :checked pseudo-class is set, its
        // background and border setters win over the transparent defaults.
        toggle.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryBrush")),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("AccentPrimaryBrush"))
            }
        });
        // The text and icon inside the content do not inherit the accent state, so these two
        // descendant styles turn them white explicitly while checked.
        toggle.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked").Descendant().OfType<TextBlock>())
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, Brushes.White) }
        });
        toggle.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked").Descendant().OfType<SymbolIcon>())
        {
            Setters = { new Setter(FAIconElement.ForegroundProperty, Brushes.White) }
        });

        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        content.Children.Add(CreateIcon(Symbol.SplitHorizontal, 14));
        content.Children.Add(new TextBlock
        {
            Text = "Include Splits",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12
        });
        toggle.Content = content;

        return toggle;
    }

    /// <summary>
    /// Builds the centred column-2 row. The accept, link, swap, edit and AI buttons bind to
    /// view-model commands. The category, payee and tags dropdowns keep field references, have
    /// names registered in the scope passed in, and each gets a flyout built once here.
    /// </summary>
    private Control CreateActionsPanel(NameScope nameScope)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(panel, 2);

        // Accept pending
        var acceptButton = new Button { Padding = new Thickness(12, 6, 12, 6) };
        // A button bound to a command follows that command's CanExecute for its enabled state, on
        // top of the visibility binding below.
        acceptButton.Bind(Button.CommandProperty, new Binding("AcceptSelectedCommand"));
        acceptButton.Classes.Add("primary");
        acceptButton.Bind(Visual.IsVisibleProperty, new Binding("HasPendingSelection"));
        ToolTip.SetTip(acceptButton, "Accept selected pending transactions (marks as Cleared)");
        var acceptContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        acceptContent.Children.Add(CreateIcon(Symbol.CheckmarkCircle, 14));
        var acceptText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        acceptText.Inlines!.Add(new Run("Accept"));
        acceptText.Inlines.Add(" ");
        var pendingRun = new Run();
        // StringFormat wraps the count in parentheses; with SelectedPendingCount 3 the label reads
        // "Accept (3)".
        pendingRun.Bind(Run.TextProperty, new Binding("SelectedPendingCount") { StringFormat = "({0})" });
        acceptText.Inlines.Add(pendingRun);
        acceptContent.Children.Add(acceptText);
        acceptButton.Content = acceptContent;
        panel.Children.Add(acceptButton);

        // Link transactions
        var linkButton = new Button { Padding = new Thickness(12, 6, 12, 6) };
        linkButton.Bind(Button.CommandProperty, new Binding("LinkTransactionsCommand"));
        linkButton.Classes.Add("secondary");
        linkButton.Bind(Visual.IsVisibleProperty, new Binding("CanLinkTransactions"));
        ToolTip.SetTip(linkButton, "Link selected transactions as a transfer pair");
        linkButton.Content = CreateIconLabel(Symbol.Link, "Link Transactions");
        panel.Children.Add(linkButton);

        // Swap status
        var swapButton = new Button { Padding = new Thickness(12, 6, 12, 6) };
        swapButton.Bind(Button.CommandProperty, new Binding("SwapStatusCommand"));
        swapButton.Classes.Add("secondary");
        swapButton.Bind(Visual.IsVisibleProperty, new Binding("CanSwapStatus"));
        ToolTip.SetTip(swapButton, "Swap statuses between two matching transactions so you can delete the wrong one");
        swapButton.Content = CreateIconLabel(Symbol.ArrowSwap, "Swap Status");
        panel.Children.Add(swapButton);

        // Set category
        SetCategoryDropDown = new DropDownButton
        {
            Padding = new Thickness(12, 6, 12, 6),
            Name = "SetCategoryDropDown"
        };
        SetCategoryDropDown.Classes.Add("secondary");
        nameScope.Register("SetCategoryDropDown", SetCategoryDropDown);
        SetCategoryDropDown.Content = CreateIconLabel(Symbol.Folder, "Set Category");
        // The flyout is created once here and reused every time the dropdown opens; per-open work
        // is left to the Opening handler it wires up.
        SetCategoryDropDown.Flyout = CreateCategoryFlyout();
        panel.Children.Add(SetCategoryDropDown);

        // Set payee
        SetPayeeDropDown = new DropDownButton
        {
            Padding = new Thickness(12, 6, 12, 6),
            Name = "SetPayeeDropDown"
        };
        SetPayeeDropDown.Classes.Add("secondary");
        nameScope.Register("SetPayeeDropDown", SetPayeeDropDown);
        SetPayeeDropDown.Content = CreateIconLabel(Symbol.Person, "Set Payee");
        SetPayeeDropDown.Flyout = CreatePayeeFlyout();
        panel.Children.Add(SetPayeeDropDown);

        // Set tags
        SetTagsDropDown = new DropDownButton
        {
            Padding = new Thickness(12, 6, 12, 6),
            Name = "SetTagsDropDown"
        };
        SetTagsDropDown.Classes.Add("secondary");
        nameScope.Register("SetTagsDropDown", SetTagsDropDown);
        SetTagsDropDown.Content = CreateIconLabel(Symbol.Tag, "Set Tags");
        SetTagsDropDown.Flyout = CreateTagsFlyout();
        panel.Children.Add(SetTagsDropDown);

        // Bulk edit
        var editButton = new Button { Padding = new Thickness(12, 6, 12, 6) };
        editButton.Bind(Button.CommandProperty, new Binding("BulkEditCommand"));
        editButton.Classes.Add("secondary");
        ToolTip.SetTip(editButton, "Edit multiple fields on selected transactions");
        editButton.Content = CreateIconLabel(Symbol.Edit, "Edit");
        panel.Children.Add(editButton);

        // AI categorize
        var aiButton = new Button();
        aiButton.Bind(Button.CommandProperty, new Binding("AiCategorizeSelectedCommand"));
        // The leading "!" negates the bound value, so the button is disabled while
        // IsAiCategorizing is true.
        aiButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsAiCategorizing"));
        aiButton.Bind(Visual.IsVisibleProperty, new Binding("IsAiAvailable"));
        aiButton.Classes.Add("secondary");
        aiButton.Padding = new Thickness(12, 6, 12, 6);
        ToolTip.SetTip(aiButton, "Use AI to automatically categorize selected uncategorized transactions");
        var aiContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var aiIcon = CreateIcon(Symbol.Sparkle, 14);
        BindResource(aiIcon, FAIconElement.ForegroundProperty, "AIAccentBrush");
        aiContent.Children.Add(aiIcon);
        var aiText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        aiText.Bind(TextBlock.TextProperty, new Binding("AiCategorizeButtonText"));
        aiContent.Children.Add(aiText);
        aiButton.Content = aiContent;
        panel.Children.Add(aiButton);

        return panel;
    }

    /// <summary>
    /// Builds the category flyout, from top to bottom: an AI entry bound exactly like the toolbar's
    /// AI button, a separator, a scrolling list of AvailableCategories capped at 350 pixels,
    /// another separator, and a "Clear Category" entry handled by a click handler.
    /// </summary>
    private Flyout CreateCategoryFlyout()
    {
        var flyout = new Flyout { Placement = PlacementMode.Bottom };
        flyout.Opening += OnCategoryFlyoutOpening;

        var border = CreateFlyoutBorder(220);
        var stack = new StackPanel();
        border.Child = stack;

        var aiButton = CreateMenuButton();
        aiButton.Bind(Button.CommandProperty, new Binding("AiCategorizeSelectedCommand"));
        aiButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsAiCategorizing"));
        aiButton.Bind(Visual.IsVisibleProperty, new Binding("IsAiAvailable"));
        var aiContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var aiIcon = CreateIcon(Symbol.Sparkle, 14);
        BindResource(aiIcon, FAIconElement.ForegroundProperty, "AIAccentBrush");
        aiContent.Children.Add(aiIcon);
        var aiText = new TextBlock { FontSize = 13 };
        aiText.Bind(TextBlock.TextProperty, new Binding("AiCategorizeButtonText"));
        aiContent.Children.Add(aiText);
        aiButton.Content = aiContent;
        stack.Children.Add(aiButton);

        var aiSeparator = new Separator { Margin = new Thickness(4, 2, 4, 2) };
        // This separator shares the AI entry's visibility binding, so when AI is unavailable the
        // flyout opens straight onto the list without a leading divider.
        aiSeparator.Bind(Visual.IsVisibleProperty, new Binding("IsAiAvailable"));
        stack.Children.Add(aiSeparator);

        // FuncDataTemplate<string> matches only string items; it ignores both lambda arguments, so
        // each item built by CreateCategoryItem has to read its value through bindings.
        stack.Children.Add(CreateScrollableList(350, "AvailableCategories",
            new FuncDataTemplate<string>((_, _) => CreateCategoryItem())));

        stack.Children.Add(new Separator { Margin = new Thickness(4, 2, 4, 2) });

        var clearButton = CreateMenuButton();
        clearButton.Click += OnClearCategoryClick;
        clearButton.Content = CreateMenuContent(Symbol.Dismiss, "Clear Category");
        stack.Children.Add(clearButton);

        flyout.Content = border;
        return flyout;
    }

    /// <summary>
    /// Builds the same layout as the category flyout without the AI entry: an AvailablePayees list
    /// capped at 350 pixels, a separator, then "Clear Payee", wired to a click handler.
    /// </summary>
    private Flyout CreatePayeeFlyout()
    {
        var flyout = new Flyout { Placement = PlacementMode.Bottom };
        flyout.Opening += OnPayeeFlyoutOpening;

        var border = CreateFlyoutBorder(220);
        var stack = new StackPanel();
        border.Child = stack;

        stack.Children.Add(CreateScrollableList(350, "AvailablePayees",
            new FuncDataTemplate<string>((_, _) => CreatePayeeItem())));

        stack.Children.Add(new Separator { Margin = new Thickness(4, 2, 4, 2) });

        var clearButton = CreateMenuButton();
        clearButton.Click += OnClearPayeeClick;
        clearButton.Content = CreateMenuContent(Symbol.Dismiss, "Clear Payee");
        stack.Children.Add(clearButton);

        flyout.Content = border;
        return flyout;
    }

    /// <summary>
    /// Builds the tags flyout, which is wider at 240. It stacks a new-tag input row, a list of
    /// BulkTagOptions capped at 300 pixels, and then the apply and clear entries, both wired to
    /// click handlers rather than commands.
    /// </summary>
    private Flyout CreateTagsFlyout()
    {
        var flyout = new Flyout { Placement = PlacementMode.Bottom };
        flyout.Opening += OnTagsFlyoutOpening;

        var border = CreateFlyoutBorder(240);
        var stack = new StackPanel();
        border.Child = stack;

        // The "*,Auto" columns let the text box take all the width that the add button does not
        // need.
        var newTagGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(8, 6, 8, 6)
        };

        var newTagBox = new TextBox
        {
            Watermark = "New tag name...",
            FontSize = 13,
            Padding = new Thickness(6, 4, 6, 4)
        };
        Grid.SetColumn(newTagBox, 0);
        // TwoWay is set so that text typed in the box is written back to NewTagName rather than
        // only displayed.
        newTagBox.Bind(TextBox.TextProperty, new Binding("NewTagName") { Mode = BindingMode.TwoWay });
        newTagGrid.Children.Add(newTagBox);

        var createTagButton = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(4, 0, 0, 0),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        Grid.SetColumn(createTagButton, 1);
        createTagButton.Bind(Button.CommandProperty, new Binding("CreateTagCommand"));
        ToolTip.SetTip(createTagButton, "Create new tag");
        var addIcon = CreateIcon(Symbol.Add, 14);
        BindResource(addIcon, FAIconElement.ForegroundProperty, "AccentPrimaryBrush");
        createTagButton.Content = addIcon;
        newTagGrid.Children.Add(createTagButton);

        stack.Children.Add(newTagGrid);
        stack.Children.Add(new Separator { Margin = new Thickness(4, 2, 4, 2) });

        // The template is typed to BulkTagOptionViewModel, so only items of that type in
        // BulkTagOptions get CreateTagOptionItem's control.
        stack.Children.Add(CreateScrollableList(300, "BulkTagOptions",
            new FuncDataTemplate<BulkTagOptionViewModel>((_, _) => CreateTagOptionItem())));

        stack.Children.Add(new Separator { Margin = new Thickness(4, 2, 4, 2) });

        var applyButton = CreateMenuButton();
        applyButton.Click += OnApplyTagsClick;
        var applyContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var applyIcon = CreateIcon(Symbol.Checkmark, 14);
        BindResource(applyIcon, FAIconElement.ForegroundProperty, "SemanticSuccessBrush");
        applyContent.Children.Add(applyIcon);
        applyContent.Children.Add(new TextBlock { Text = "Apply Selected Tags", FontSize = 13 });
        applyButton.Content = applyContent;
        stack.Children.Add(applyButton);

        var clearButton = CreateMenuButton();
        clearButton.Click += OnClearTagsClick;
        clearButton.Content = CreateMenuContent(Symbol.Dismiss, "Clear All Tags");
        stack.Children.Add(clearButton);

        flyout.Content = border;
        return flyout;
    }

    /// <summary>
    /// Builds column 3 from left to right: a stack of status buttons, a stack of business/personal
    /// buttons, a thin vertical divider, a clear-selection icon button and a danger-styled delete
    /// button.
    /// </summary>
    private static Control CreateStatusPanel()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(panel, 3);

        var statusStack = new StackPanel { Spacing = 2 };
        statusStack.Children.Add(CreateStatusButton("Mark Cleared", "MarkClearedCommand"));
        statusStack.Children.Add(CreateStatusButton("Mark Pending", "MarkPendingCommand"));
        var reconciledButton = CreateStatusButton("Mark Reconciled", "MarkReconciledCommand");
        // Mark Reconciled is the only status button with a visibility binding; Mark Cleared and
        // Mark Pending always show alongside it.
        reconciledButton.Bind(Visual.IsVisibleProperty, new Binding("CanMarkReconciled"));
        ToolTip.SetTip(reconciledButton, "Mark selected cleared transactions as reconciled (requires Unlock Reconciled Transactions setting)");
        statusStack.Children.Add(reconciledButton);
        panel.Children.Add(statusStack);

        var usageStack = new StackPanel { Spacing = 2 };
        usageStack.Children.Add(CreateUsageButton(Symbol.Building, "Mark as Business", "MarkAsBusinessCommand"));
        usageStack.Children.Add(CreateUsageButton(Symbol.Person, "Mark as Personal", "MarkAsPersonalCommand"));
        panel.Children.Add(usageStack);

        // A 1-pixel-wide, 36-pixel-tall Separator acts as a vertical divider, with its colour
        // taken from the theme through the dynamic resource.
        var separator = new Separator { Width = 1, Height = 36 };
        BindResource(separator, TemplatedControl.BackgroundProperty, "BorderDefaultBrush");
        panel.Children.Add(separator);

        var clearSelectionButton = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(8),
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        clearSelectionButton.Bind(Button.CommandProperty, new Binding("ClearSelectionCommand"));
        ToolTip.SetTip(clearSelectionButton, "Clear selection");
        // This style is scoped to the button itself and targets the :pointerover state to set the
        // hover brush; otherwise the button keeps the transparent background set above.
        clearSelectionButton.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush"))
            }
        });
        var dismissIcon = CreateIcon(Symbol.Dismiss, 16);
        BindResource(dismissIcon, FAIconElement.ForegroundProperty, "TextSecondaryBrush");
        clearSelectionButton.Content = dismissIcon;
        panel.Children.Add(clearSelectionButton);

        var deleteButton = new Button { Padding = new Thickness(8) };
        deleteButton.Bind(Button.CommandProperty, new Binding("DeleteSelectedCommand"));
        deleteButton.Classes.Add("danger");
        ToolTip.SetTip(deleteButton, "Delete selected transactions");
        deleteButton.Content = CreateIcon(Symbol.Delete, 16);
        panel.Children.Add(deleteButton);

        return panel;
    }

    /// <summary>
    /// Makes a small secondary button that shows text only, with its command bound by the path
    /// passed in. MinWidth 100 gives the stacked status buttons at least a common width.
    /// </summary>
    private static Button CreateStatusButton(string text, string commandPath)
    {
        var button = new Button
        {
            Content = text,
            Padding = new Thickness(10, 4, 10, 4),
            FontSize = 11,
            MinWidth = 100
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        button.Classes.Add("secondary");
        return button;
    }

    /// <summary>
    /// Works like CreateStatusButton but puts a 12-point icon before the text and uses MinWidth
    /// 120, since the usage labels are longer.
    /// </summary>
    private static Button CreateUsageButton(Symbol symbol, string text, string commandPath)
    {
        var button = new Button
        {
            Padding = new Thickness(10, 4, 10, 4),
            FontSize = 11,
            MinWidth = 120
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        button.Classes.Add("secondary");
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        content.Children.Add(CreateIcon(symbol, 12));
        content.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        button.Content = content;
        return button;
    }

    /// <summary>
    /// Returns the themed outer frame shared by all three flyouts; minWidth is 220 for category and
    /// payee and 240 for tags.
    /// </summary>
    private static Border CreateFlyoutBorder(double minWidth)
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(2),
            MinWidth = minWidth
        };
        BindResource(border, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(border, Border.BorderBrushProperty, "BorderDefaultBrush");
        return border;
    }

    /// <summary>
    /// Wraps a bound ItemsControl in a ScrollViewer. Horizontal scrolling is disabled, so items are
    /// measured to the viewer's width rather than growing sideways. The vertical bar is Auto, so it
    /// appears only once the list passes maxHeight.
    /// </summary>
    private static ScrollViewer CreateScrollableList(double maxHeight, string itemsPath, IDataTemplate itemTemplate)
    {
        var scrollViewer = new ScrollViewer
        {
            MaxHeight = maxHeight,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        var items = new ItemsControl { ItemTemplate = itemTemplate };
        // itemsPath is a plain binding path, so the list comes from that property on the inherited
        // DataContext.
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        scrollViewer.Content = items;
        return scrollViewer;
    }

    /// <summary>
    /// Returns a flat, borderless button that stretches across the flyout with left-aligned
    /// content, so menu entries look like full-width rows instead of buttons.
    /// </summary>
    private static Button CreateMenuButton()
    {
        return new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Left,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(10, 6, 10, 6),
            CornerRadius = new CornerRadius(2),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
    }

    /// <summary>
    /// Used inside flyouts: a 14-point icon and 13-point text, without the vertical centring that
    /// CreateIconLabel applies.
    /// </summary>
    private static StackPanel CreateMenuContent(Symbol symbol, string text)
    {
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        content.Children.Add(CreateIcon(symbol, 14));
        content.Children.Add(new TextBlock { Text = text, FontSize = 13 });
        return content;
    }

    /// <summary>
    /// Used for toolbar button content: a 14-point icon and vertically centred text at the button's
    /// inherited font size.
    /// </summary>
    private static StackPanel CreateIconLabel(Symbol symbol, string text)
    {
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        content.Children.Add(CreateIcon(symbol, 14));
        content.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        return content;
    }

    /// <summary>
    /// SymbolIcon draws its glyph at its FontSize, so the size passed in becomes the icon's point
    /// size.
    /// </summary>
    private static SymbolIcon CreateIcon(Symbol symbol, double size)
    {
        return new SymbolIcon { Symbol = symbol, FontSize = size };
    }

    /// <summary>
    /// Binds the property through a DynamicResourceExtension rather than setting a looked-up value
    /// once. The resource key is resolved from the target's place in the tree, and the property
    /// updates whenever that resource changes.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, new DynamicResourceExtension(resourceKey));
    }
}
