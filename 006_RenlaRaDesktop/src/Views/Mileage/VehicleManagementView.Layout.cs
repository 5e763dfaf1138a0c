/*
 * Builds the whole vehicle management screen in code and binds every part of it to the view's data
 * context by property path. BuildLayout sets the view's Content to a three-row grid and fills it
 * with a header, a content area, a close button and two full-size overlays. The content area shows
 * one of several states, chosen by view-model flags: loading, error, empty or the vehicle list.
 * The overlays hold the add/edit form, which binds to paths under VehicleDialogViewModel, and the
 * delete confirmation. Child order matters, because later children draw above earlier ones.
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
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Mileage;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class VehicleManagementView : UserControl
{
    /// <summary>
    /// Packed colour for the backdrop behind both overlays. The backdrop has a background, so it
    /// takes hit tests and pointer clicks over the dimmed area never reach the controls beneath it.
    /// </summary>
    private const uint OverlayColor = 0xF0000000u;
    /// <summary>
    /// Shared by the editor card and the delete dialog. The string is parsed with BoxShadows.Parse
    /// each time an overlay is built, so any edit must stay in a form that parser accepts.
    /// </summary>
    private const string CardShadow = "0 8 32 0 #40000000";

    /// <summary>
    /// Must run before the view shows anything, since it is what assigns Content. The order of the
    /// Add calls is the drawing order within the shared grid cells. The two overlays come last so
    /// they cover the header, list and close button, and the delete overlay comes after the editor
    /// overlay.
    /// </summary>
    private void BuildLayout()
    {
        // Gives the root view a stable automation id and name, so UI automation and screen readers
        // can find it regardless of its visual layout.
        AutomationProperties.SetAutomationId(this, "VehicleManagementView");
        AutomationProperties.SetName(this, "Vehicle Management");

        // Header and close button take their natural heights and the content area gets the
        // remaining height. That limited height is what lets the list's ScrollViewer scroll
        // instead of growing past the window.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto")
        };
        Content = root;

        root.Children.Add(BuildHeader());
        root.Children.Add(BuildContentArea());
        root.Children.Add(BuildCloseButton());
        root.Children.Add(BuildEditorOverlay());
        root.Children.Add(BuildDeleteConfirmationOverlay());
    }

    /// <summary>
    /// DynamicResourceExtension looks up the key through the resource hierarchy while the app runs
    /// and follows later changes to that resource. So these colours and radii change with the theme
    /// and are not fixed when the view is built.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, new DynamicResourceExtension(resourceKey));
    }

    /// <summary>
    /// A plain Binding resolves its path against the target's inherited DataContext, so every path
    /// here refers to the view's data context or, for dotted paths, to objects reachable from it. A
    /// leading "!" negates a boolean value. Paths are plain strings, so a misspelt name is not
    /// caught at compile time.
    /// </summary>
    private static void BindPath(AvaloniaObject target, AvaloniaProperty property, string path)
    {
        target.Bind(property, new Binding(path));
    }

    private Control BuildHeader()
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 16)
        };
        // Row 0 of the root grid. The bottom margin separates the header from the content area
        // below it.
        Grid.SetRow(header, 0);

        var title = new TextBlock
        {
            Text = "Manage Vehicles",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold
        };
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        header.Children.Add(title);

        var addButton = new Button();
        Grid.SetColumn(addButton, 1);
        // This shares AddVehicleCommand with the empty-state button, so both buttons start the
        // same add flow in the view model.
        BindPath(addButton, Button.CommandProperty, "AddVehicleCommand");
        BindResource(addButton, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
        BindResource(addButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        // The automation id lets UI tests click this button without relying on its text or icon.
        AutomationProperties.SetAutomationId(addButton, "VehicleAddButton");

        var addContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        addContent.Children.Add(new SymbolIcon
        {
            Symbol = (Symbol)2,
            FontSize = 16
        });
        addContent.Children.Add(new TextBlock { Text = "Add Vehicle" });
        addButton.Content = addContent;
        header.Children.Add(addButton);

        return header;
    }

    /// <summary>
    /// Four states share one Panel cell and overlap. Only the view model's IsLoading, HasError,
    /// ShowEmptyState and HasVehicles flags decide which one shows. If more than one is true at once, they
    /// draw stacked over each other.
    /// </summary>
    private Control BuildContentArea()
    {
        var area = new Panel();
        Grid.SetRow(area, 1);

        // Loading state
        var loading = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 12
        };
        // The loading state appears only while IsLoading is true. It does not hide the other
        // states itself; those follow their own flags.
        BindPath(loading, Visual.IsVisibleProperty, "IsLoading");
        loading.Children.Add(new FluentAvalonia.UI.Controls.FAProgressRing
        {
            IsIndeterminate = true,
            Width = 32,
            Height = 32
        });
        var loadingText = new TextBlock { Text = "Loading vehicles..." };
        BindResource(loadingText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        loading.Children.Add(loadingText);
        area.Children.Add(loading);

        // Error state
        var error = new Border
        {
            Padding = new Thickness(16),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The error panel is driven by HasError and shows the ErrorMessage text bound below it.
        BindPath(error, Visual.IsVisibleProperty, "HasError");
        BindResource(error, Border.BackgroundProperty, "SemanticErrorMutedBrush");
        BindResource(error, Border.CornerRadiusProperty, "RadiusMedium");

        var errorContent = new StackPanel
        {
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        var errorIcon = new SymbolIcon
        {
            Symbol = (Symbol)425,
            FontSize = 32
        };
        BindResource(errorIcon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, "SemanticErrorBrush");
        errorContent.Children.Add(errorIcon);

        var errorText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindPath(errorText, TextBlock.TextProperty, "ErrorMessage");
        BindResource(errorText, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        errorContent.Children.Add(errorText);

        var retryButton = new Button
        {
            Content = "Retry",
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // Retry runs the same LoadVehiclesCommand, so retrying is just another full load.
        BindPath(retryButton, Button.CommandProperty, "LoadVehiclesCommand");
        errorContent.Children.Add(retryButton);

        error.Child = errorContent;
        area.Children.Add(error);

        // Empty state
        var empty = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 16
        };
        // The empty state uses its own ShowEmptyState flag rather than an inverted HasVehicles, so
        // the view model decides whether an empty list and a load error can both show.
        BindPath(empty, Visual.IsVisibleProperty, "ShowEmptyState");

        var emptyIcon = new SymbolIcon
        {
            Symbol = (Symbol)757,
            FontSize = 48
        };
        BindResource(emptyIcon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, "TextTertiaryBrush");
        empty.Children.Add(emptyIcon);

        var emptyTitle = new TextBlock
        {
            Text = "No vehicles yet",
            FontSize = 18,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(emptyTitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        empty.Children.Add(emptyTitle);

        var emptyHint = new TextBlock
        {
            Text = "Add a vehicle to start tracking mileage",
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(emptyHint, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        empty.Children.Add(emptyHint);

        var addFirstButton = new Button
        {
            Content = "Add Your First Vehicle",
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // Same command and accent styling as the header's add button, so the empty state's call to
        // action behaves exactly like that button.
        BindPath(addFirstButton, Button.CommandProperty, "AddVehicleCommand");
        BindResource(addFirstButton, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
        BindResource(addFirstButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        empty.Children.Add(addFirstButton);
        area.Children.Add(empty);

        // Vehicle list
        var scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        // Only the ScrollViewer is hidden when HasVehicles is false. The ItemsControl inside stays
        // bound to Vehicles the whole time.
        BindPath(scroller, Visual.IsVisibleProperty, "HasVehicles");

        var list = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<VehicleItemViewModel>((_, _) => BuildVehicleItem(), true)
        };
        // Items come from the Vehicles collection on the view's data context.
        BindPath(list, ItemsControl.ItemsSourceProperty, "Vehicles");
        scroller.Content = list;
        area.Children.Add(scroller);

        return area;
    }

    private Control BuildCloseButton()
    {
        var closeButton = new Button
        {
            Content = "Close",
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0),
            MinWidth = 80
        };
        // Row 2 of the root grid, right-aligned below the content area. It binds to CloseCommand,
        // and the automation id gives tests a stable handle.
        Grid.SetRow(closeButton, 2);
        BindPath(closeButton, Button.CommandProperty, "CloseCommand");
        AutomationProperties.SetAutomationId(closeButton, "VehicleCloseButton");
        return closeButton;
    }

    /// <summary>
    /// Used for the small caption above each editor column. Callers pass text already in capitals,
    /// and the letter spacing widens it.
    /// </summary>
    private static TextBlock CreateSectionTitle(string text)
    {
        var title = new TextBlock
        {
            Text = text,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 1
        };
        BindResource(title, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        return title;
    }

    /// <summary>
    /// Used for the editor's field captions, with primary text colour and medium weight so labels
    /// stand out from the watermark text.
    /// </summary>
    private static TextBlock CreateFieldLabel(string text)
    {
        var label = new TextBlock
        {
            Text = text,
            FontSize = 13,
            FontWeight = FontWeight.Medium
        };
        BindResource(label, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return label;
    }

    /// <summary>
    /// The TextBox.Text binding uses the property's default mode, which is two-way for
    /// TextBox.Text, so typed text flows back into the VehicleDialogViewModel.
    /// </summary>
    private static TextBox CreateTextField(string path, string watermark)
    {
        var textBox = new TextBox
        {
            Watermark = watermark,
            FontSize = 14,
            Padding = new Thickness(12, 10, 12, 10)
        };
        BindPath(textBox, TextBox.TextProperty, path);
        return textBox;
    }

    /// <summary>
    /// Builds two-line checkbox content, a 14-point title over a 12-point muted description, with a
    /// 2-pixel gap between them.
    /// </summary>
    private static StackPanel CreateOptionContent(string title, string description)
    {
        var content = new StackPanel { Spacing = 2 };

        var titleText = new TextBlock
        {
            Text = title,
            FontSize = 14
        };
        BindResource(titleText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        content.Children.Add(titleText);

        var descriptionText = new TextBlock
        {
            Text = description,
            FontSize = 12
        };
        BindResource(descriptionText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        content.Children.Add(descriptionText);

        return content;
    }

    /// <summary>
    /// Spans all three root rows so it covers the whole view, and it is shown only while
    /// IsVehicleDialogOpen is true.
    /// </summary>
    private Control BuildEditorOverlay()
    {
        var overlay = new Panel();
        // A row span of 3 with no row set places the overlay from row 0 across all rows, so the
        // backdrop covers the whole view.
        Grid.SetRowSpan(overlay, 3);
        BindPath(overlay, Visual.IsVisibleProperty, "IsVehicleDialogOpen");

        overlay.Children.Add(new Border
        {
            Background = new ImmutableSolidColorBrush(OverlayColor)
        });

        // The card is centred and sized to its content, clamped between 900 and 1000 wide. It does
        // not shrink below 900 even when the view is narrower.
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            BoxShadow = BoxShadows.Parse(CardShadow),
            MinWidth = 900,
            MaxWidth = 1000,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(card, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");

        // Header, body and footer set their own rows (0, 1, 2), which is why they can be added in
        // any order. The star row lets the body's ScrollViewer scroll when the card is
        // height-limited.
        var layout = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto")
        };
        layout.Children.Add(BuildEditorHeader());
        layout.Children.Add(BuildEditorBody());
        layout.Children.Add(BuildEditorFooter());
        card.Child = layout;

        overlay.Children.Add(card);
        return overlay;
    }

    private Control BuildEditorHeader()
    {
        var header = new Border
        {
            Padding = new Thickness(24, 20, 24, 20),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        Grid.SetRow(header, 0);
        BindResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };

        var title = new TextBlock
        {
            FontSize = 20,
            FontWeight = FontWeight.SemiBold
        };
        // The heading text comes from the dialog view model, so the same card serves both adding
        // and editing with no change here.
        BindPath(title, TextBlock.TextProperty, "VehicleDialogViewModel.Title");
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        headerGrid.Children.Add(title);

        var dismissButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            VerticalAlignment = VerticalAlignment.Top,
            Content = new SymbolIcon
            {
                Symbol = (Symbol)112,
                FontSize = 18
            }
        };
        Grid.SetColumn(dismissButton, 1);
        // The corner dismiss button and the footer Cancel share CancelCommand, so both close the
        // editor the same way.
        BindPath(dismissButton, Button.CommandProperty, "VehicleDialogViewModel.CancelCommand");
        headerGrid.Children.Add(dismissButton);

        header.Child = headerGrid;
        return header;
    }

    private Control BuildEditorBody()
    {
        var scroller = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Grid.SetRow(scroller, 1);

        var body = new StackPanel
        {
            Margin = new Thickness(24, 20, 24, 24)
        };

        // Two equal star columns with a 24-pixel gap. Example: at the 900 minimum width, 2 pixels
        // of card border and 48 of body margin leave 850. Taking away the 24-pixel gap leaves 826,
        // so each column gets 413.
        var columns = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,24,*")
        };

        // Vehicle details column
        var details = new StackPanel { Spacing = 20 };
        Grid.SetColumn(details, 0);
        details.Children.Add(CreateSectionTitle("VEHICLE DETAILS"));

        var nameField = new StackPanel { Spacing = 6 };
        var nameLabel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        nameLabel.Children.Add(CreateFieldLabel("Name"));
        // The asterisk is only a visual marker. The form's enabling is controlled elsewhere by the
        // CanSave binding on the Save button.
        var requiredMark = new TextBlock
        {
            Text = "*",
            FontSize = 13
        };
        BindResource(requiredMark, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        nameLabel.Children.Add(requiredMark);
        nameField.Children.Add(nameLabel);
        nameField.Children.Add(CreateTextField("VehicleDialogViewModel.Name", "e.g., My Car, Work Truck"));
        details.Children.Add(nameField);

        // Make and Model sit side by side in equal halves of the details column, with a 16-pixel
        // spacer column between them.
        var makeModel = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,16,*")
        };
        var makeField = new StackPanel { Spacing = 6 };
        Grid.SetColumn(makeField, 0);
        makeField.Children.Add(CreateFieldLabel("Make"));
        makeField.Children.Add(CreateTextField("VehicleDialogViewModel.Make", "e.g., Toyota"));
        makeModel.Children.Add(makeField);

        var modelField = new StackPanel { Spacing = 6 };
        Grid.SetColumn(modelField, 2);
        modelField.Children.Add(CreateFieldLabel("Model"));
        modelField.Children.Add(CreateTextField("VehicleDialogViewModel.Model", "e.g., Camry"));
        makeModel.Children.Add(modelField);
        details.Children.Add(makeModel);

        var yearField = new StackPanel { Spacing = 6 };
        yearField.Children.Add(CreateFieldLabel("Year"));
        // DecimalPlaces 0 limits the year to whole numbers. The value binds to VehicleDialogViewModel.Year, so the
        // type of that property must be one NumericTextBox.Value can convert to.
        var yearBox = new NumericTextBox
        {
            DecimalPlaces = 0,
            MaxWidth = 150,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        BindPath(yearBox, NumericTextBox.ValueProperty, "VehicleDialogViewModel.Year");
        yearField.Children.Add(yearBox);
        details.Children.Add(yearField);

        columns.Children.Add(details);

        // Options column
        var options = new StackPanel { Spacing = 20 };
        Grid.SetColumn(options, 2);
        options.Children.Add(CreateSectionTitle("OPTIONS"));

        var optionsCard = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16)
        };
        BindResource(optionsCard, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        var optionsList = new StackPanel { Spacing = 16 };

        var defaultCheck = new CheckBox
        {
            Content = CreateOptionContent("Set as default vehicle", "This vehicle will be pre-selected for new trips")
        };
        BindPath(defaultCheck, ToggleButton.IsCheckedProperty, "VehicleDialogViewModel.SetAsDefault");
        // The default option shows only when not editing, and the active option below shows only
        // when editing. For either value of IsEditing, exactly one of the two checkboxes is
        // visible.
        BindPath(defaultCheck, Visual.IsVisibleProperty, "!VehicleDialogViewModel.IsEditing");
        optionsList.Children.Add(defaultCheck);

        var activeCheck = new CheckBox
        {
            Content = CreateOptionContent("Vehicle is active", "Inactive vehicles won't appear in dropdowns")
        };
        // IsChecked binds two-way by default for a CheckBox, so toggling writes IsActive back to
        // the dialog view model.
        BindPath(activeCheck, ToggleButton.IsCheckedProperty, "VehicleDialogViewModel.IsActive");
        BindPath(activeCheck, Visual.IsVisibleProperty, "VehicleDialogViewModel.IsEditing");
        optionsList.Children.Add(activeCheck);

        optionsCard.Child = optionsList;
        options.Children.Add(optionsCard);

        var notesField = new StackPanel { Spacing = 6 };
        notesField.Children.Add(CreateFieldLabel("Notes"));
        var notesBox = CreateTextField("VehicleDialogViewModel.Notes", "Optional notes about this vehicle...");
        // AcceptsReturn makes Enter insert a line break instead of being left to other handlers.
        // With wrapping and a 100-pixel minimum height, the notes field grows with its content
        // inside the scrolling body.
        notesBox.AcceptsReturn = true;
        notesBox.TextWrapping = TextWrapping.Wrap;
        notesBox.MinHeight = 100;
        notesField.Children.Add(notesBox);
        options.Children.Add(notesField);

        var editorError = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12)
        };
        BindResource(editorError, Border.BackgroundProperty, "SemanticErrorMutedBrush");
        BindResource(editorError, Border.BorderBrushProperty, "SemanticErrorBrush");
        // This is the dialog's own HasError, separate from the list's HasError on the view's data
        // context, so a save error appears inside the card.
        BindPath(editorError, Visual.IsVisibleProperty, "VehicleDialogViewModel.HasError");

        var editorErrorText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13
        };
        BindPath(editorErrorText, TextBlock.TextProperty, "VehicleDialogViewModel.ErrorMessage");
        BindResource(editorErrorText, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        editorError.Child = editorErrorText;
        options.Children.Add(editorError);

        columns.Children.Add(options);

        body.Children.Add(columns);
        scroller.Content = body;
        return scroller;
    }

    private Control BuildEditorFooter()
    {
        var footer = new Border
        {
            Padding = new Thickness(24, 16, 24, 16),
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        Grid.SetRow(footer, 2);
        BindResource(footer, Border.BorderBrushProperty, "BorderDefaultBrush");
        BindResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        // The empty star column takes the spare width and pushes Cancel and Save to the right
        // edge.
        var footerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto")
        };

        var cancelButton = new Button
        {
            Content = "Cancel",
            Padding = new Thickness(24, 10, 24, 10),
            MinWidth = 100,
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(cancelButton, 1);
        BindPath(cancelButton, Button.CommandProperty, "VehicleDialogViewModel.CancelCommand");
        footerGrid.Children.Add(cancelButton);

        var saveButton = new Button
        {
            Padding = new Thickness(24, 10, 24, 10),
            MinWidth = 120,
            CornerRadius = new CornerRadius(6)
        };
        Grid.SetColumn(saveButton, 2);
        BindPath(saveButton, Button.CommandProperty, "VehicleDialogViewModel.SaveCommand");
        // A Button is usable only when its IsEnabled is true and its command can execute. Save
        // therefore needs CanSave and SaveCommand to both allow it.
        BindPath(saveButton, InputElement.IsEnabledProperty, "VehicleDialogViewModel.CanSave");
        BindResource(saveButton, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
        BindResource(saveButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");

        var saveContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        var savingRing = new FluentAvalonia.UI.Controls.FAProgressRing
        {
            Width = 16,
            Height = 16,
            IsIndeterminate = true
        };
        // While IsSaving is true the ring and "Saving..." show and "Save" is hidden. The negated
        // binding on "Save" makes the two labels mutually exclusive.
        BindPath(savingRing, Visual.IsVisibleProperty, "VehicleDialogViewModel.IsSaving");
        saveContent.Children.Add(savingRing);

        var saveText = new TextBlock { Text = "Save" };
        BindPath(saveText, Visual.IsVisibleProperty, "!VehicleDialogViewModel.IsSaving");
        saveContent.Children.Add(saveText);

        var savingText = new TextBlock { Text = "Saving..." };
        BindPath(savingText, Visual.IsVisibleProperty, "VehicleDialogViewModel.IsSaving");
        saveContent.Children.Add(savingText);

        saveButton.Content = saveContent;
        footerGrid.Children.Add(saveButton);

        footer.Child = footerGrid;
        return footer;
    }

    /// <summary>
    /// Shown only while IsDeleteDialogOpen is true. It is added after the editor overlay so it
    /// draws above it.
    /// </summary>
    private Control BuildDeleteConfirmationOverlay()
    {
        var overlay = new Panel();
        Grid.SetRowSpan(overlay, 3);
        // Bound to IsDeleteDialogOpen on the view's data context, not the dialog view model, so it
        // can open with or without the editor.
        BindPath(overlay, Visual.IsVisibleProperty, "IsDeleteDialogOpen");

        overlay.Children.Add(new Border
        {
            Background = new ImmutableSolidColorBrush(OverlayColor)
        });

        // A fixed width of 400 keeps the confirmation text wrapping at the same width whatever the
        // size of the view.
        var dialog = new Border
        {
            Width = 400,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(24),
            BoxShadow = BoxShadows.Parse(CardShadow)
        };
        BindResource(dialog, Border.BackgroundProperty, "BackgroundElevatedBrush");
        BindResource(dialog, Border.CornerRadiusProperty, "RadiusLarge");

        var content = new StackPanel { Spacing = 16 };

        var warningIcon = new SymbolIcon
        {
            Symbol = (Symbol)314,
            FontSize = 48,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(warningIcon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, "SemanticWarningBrush");
        content.Children.Add(warningIcon);

        content.Children.Add(new TextBlock
        {
            Text = "Delete Vehicle?",
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        });

        var question = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center
        };
        BindResource(question, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // The sentence is built from inlines: lead text, a space, the bold name, then the ending.
        // Example: a vehicle named "Work Truck" reads "Are you sure you want to delete Work Truck?
        // This action cannot be undone."
        question.Inlines!.Add(new Run { Text = "Are you sure you want to delete" });
        question.Inlines.Add(" ");
        var vehicleName = new Run { FontWeight = FontWeight.SemiBold };
        // The name comes from VehicleBeingModified. If that is null, the binding yields no text and the
        // sentence reads with the name left out.
        BindPath(vehicleName, Run.TextProperty, "VehicleBeingModified.Name");
        question.Inlines.Add(vehicleName);
        question.Inlines.Add(new Run { Text = "? This action cannot be undone." });
        content.Children.Add(question);

        var cascadeWarning = new TextBlock
        {
            Text = "All mileage entries for this vehicle will also be deleted.",
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(cascadeWarning, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        content.Children.Add(cascadeWarning);

        var buttons = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(0, 8, 0, 0)
        };

        var cancelButton = new Button
        {
            Content = "Cancel",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(cancelButton, 0);
        // Cancel and confirm both go to commands on the view's data context, so closing this
        // overlay is up to the view model clearing IsDeleteDialogOpen.
        BindPath(cancelButton, Button.CommandProperty, "CancelDeleteCommand");
        buttons.Children.Add(cancelButton);

        var deleteButton = new Button
        {
            Content = "Delete",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(deleteButton, 1);
        BindPath(deleteButton, Button.CommandProperty, "ConfirmDeleteCommand");
        // The error brush marks Delete as the destructive choice, and inverse text keeps its label
        // readable on that background.
        BindResource(deleteButton, TemplatedControl.BackgroundProperty, "SemanticErrorBrush");
        BindResource(deleteButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        buttons.Children.Add(deleteButton);

        content.Children.Add(buttons);
        dialog.Child = content;
        overlay.Children.Add(dialog);

        return overlay;
    }
}
