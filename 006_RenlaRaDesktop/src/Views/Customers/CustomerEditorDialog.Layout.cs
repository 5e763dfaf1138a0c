/*
 * Builds the customer editor dialog's whole visual tree in code, with no XAML: a header, a
 * scrolling two-column body and a footer, stacked in a three-row grid inside a bordered frame.
 * Every input, label and button binds by property name to the dialog's DataContext, so the view
 * model must expose names such as Title, Name, ErrorMessage, IsValid and SaveCommand. Brushes are
 * attached through dynamic resource keys, so they follow theme changes. Small helpers compose the
 * tree: At sets a control's grid column, and Columns then drops the control into a grid whose
 * column definitions make that index meaningful.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Behaviors;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Desktop.Views.Customers;

public partial class CustomerEditorDialog : UserControl
{
    /// <summary>
    /// Shared by the text inputs, the payment-terms picker and the notes box so their text lines up
    /// vertically.
    /// </summary>
    private static readonly Thickness InputPadding = new(12, 10, 12, 10);

    /// <summary>
    /// Each Build* method sets its own Grid.Row, so placement comes from those calls rather than
    /// from the order of Add. With rows "Auto,*,Auto", the header and footer take their natural
    /// height and the body gets what is left.
    /// </summary>
    private static void BuildLayout(CustomerEditorDialog dialog)
    {
        SetResource(dialog, TemplatedControl.BackgroundProperty, "BackgroundPrimaryBrush");
        AutomationProperties.SetAutomationId(dialog, "CustomerEditorDialog");
        AutomationProperties.SetName(dialog, "Customer Editor");

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        layout.Children.Add(BuildHeader());
        layout.Children.Add(BuildBody());
        layout.Children.Add(BuildFooter());

        // The width is clamped between 900 and 1000, and the frame stretches vertically so the
        // body row can fill the available height.
        var frame = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            MinWidth = 900,
            MaxWidth = 1000,
            VerticalAlignment = VerticalAlignment.Stretch,
            Child = layout
        };
        SetResource(frame, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        SetResource(frame, Border.BorderBrushProperty, "BorderDefaultBrush");
        dialog.Content = frame;
    }

    /// <summary>
    /// The close button binds to the same CancelCommand as the footer's Cancel button, so both ways
    /// of closing go through one command.
    /// </summary>
    private static Border BuildHeader()
    {
        var title = new TextBlock
        {
            FontSize = 20,
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.TextProperty] = new Binding("Title")
        };
        SetResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");

        var closeButton = At(new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = (Symbol)112, FontSize = 18 },
            [!Button.CommandProperty] = new Binding("CancelCommand")
        }, 1);

        // The title is not passed through At, so it stays in column 0, the star column, and fills
        // the space to the left of the Auto-sized close button.
        var header = new Border
        {
            Padding = new Thickness(24, 20, 24, 20),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = Columns("*,Auto", title, closeButton)
        };
        SetResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");
        Grid.SetRow(header, 0);
        return header;
    }

    /// <summary>
    /// Builds a "*,24,*" grid: the left column sits at index 0 and the right at index 2, with the
    /// 24-pixel column 1 as a gutter.
    /// </summary>
    private static ScrollViewer BuildBody()
    {
        // The Customer Name label is followed by a red asterisk; none of the other labels has one.
        var requiredLabel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        var asterisk = new TextBlock { Text = "*", FontSize = 13 };
        SetResource(asterisk, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        requiredLabel.Children.Add(FieldLabel("Customer Name"));
        requiredLabel.Children.Add(asterisk);

        var phoneInput = Input("Phone", "(555) 123-4567", "CustomerEditorDialogPhoneInput");
        // PhoneNumberBehavior is switched on for this phone input only; the shipping and other
        // text inputs do not get it.
        PhoneNumberBehavior.SetIsEnabled(phoneInput, true);

        var leftColumn = At(new StackPanel { Spacing = 20 }, 0);
        leftColumn.Children.AddRange(new Control[]
        {
            SectionHeader("BASIC INFORMATION", false),
            Field(requiredLabel,
                Input("Name", "e.g., Acme Corporation", "CustomerEditorDialogNameInput"),
                ErrorText("NameError")),
            Columns("*,16,*",
                At(Field(FieldLabel("Contact Person"), Input("ContactName", "e.g., John Smith", "CustomerEditorDialogContactNameInput")), 0),
                At(Field(FieldLabel("Account Number"), Input("AccountNumber", "Internal reference", "CustomerEditorDialogAccountNumberInput")), 2)),
            Columns("*,16,*",
                At(Field(FieldLabel("Email"), Input("Email", "email@example.com", "CustomerEditorDialogEmailInput"), ErrorText("EmailError")), 0),
                At(Field(FieldLabel("Phone"), phoneInput), 2)),
            Columns("*,16,*",
                At(Field(FieldLabel("Website"), Input("Website", "https://www.example.com")), 0),
                At(Field(FieldLabel("Tax ID"), Input("TaxId", "EIN or SSN")), 2)),
            SectionHeader("BILLING ADDRESS", true),
            Field(FieldLabel("Street Address"), Input("BillingLine1", "123 Main Street", "CustomerEditorDialogBillingLine1Input")),
            Field(FieldLabel("Address Line 2"), Input("BillingLine2", "Suite, Unit, Building, etc.")),
            Columns("2*,16,*,16,*",
                At(Field(FieldLabel("City"), Input("BillingCity", "City", "CustomerEditorDialogBillingCityInput")), 0),
                At(Field(FieldLabel("State"), Input("BillingState", "ST", "CustomerEditorDialogBillingStateInput")), 2),
                At(Field(FieldLabel("ZIP"), Input("BillingPostalCode", "12345", "CustomerEditorDialogBillingPostalCodeInput")), 4))
        });

        // Options come from PaymentTermsOptions, the selection is bound to DefaultPaymentTerms,
        // and each item is drawn by BuildPaymentTermsItem through a data template typed to
        // PaymentTerms.
        var termsPicker = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontSize = 14,
            Padding = InputPadding,
            ItemTemplate = new FuncDataTemplate<PaymentTerms>((terms, _) => BuildPaymentTermsItem(terms)),
            [!ItemsControl.ItemsSourceProperty] = new Binding("PaymentTermsOptions"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("DefaultPaymentTerms")
        };

        // DecimalPlaces 0 keeps the day count whole, and the thousands separator is off so a count
        // like 1000 is not shown as "1,000". The binding is explicitly two-way so typed values
        // reach CustomPaymentTermsDays.
        var daysInput = new NumericTextBox
        {
            DecimalPlaces = 0,
            UseThousandSeparator = false,
            Watermark = "0",
            Width = 100,
            [!NumericTextBox.ValueProperty] = new Binding("CustomPaymentTermsDays") { Mode = BindingMode.TwoWay }
        };
        // Placed in column 2 of the "*,16,Auto" grid beside the picker; it is shown only while
        // ShowCustomDays is true, and the Auto column then collapses to nothing.
        var daysField = At(Field(FieldLabel("Days"), daysInput), 2);
        daysField[!Visual.IsVisibleProperty] = new Binding("ShowCustomDays");

        // The checkbox only writes ShippingAddressSameAsBilling. The shipping panel below is
        // hidden through a separate ShowShippingAddress property, so the view model must change
        // that property when the box is toggled.
        var sameAsBilling = new CheckBox
        {
            Content = "Same as billing address",
            FontSize = 14,
            [!ToggleButton.IsCheckedProperty] = new Binding("ShippingAddressSameAsBilling")
        };
        var sameAsBillingCard = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Child = sameAsBilling
        };
        SetResource(sameAsBillingCard, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        // Unlike the billing section, the shipping address has no second address line and its
        // inputs carry no automation IDs.
        var shippingAddress = new StackPanel
        {
            Spacing = 16,
            [!Visual.IsVisibleProperty] = new Binding("ShowShippingAddress")
        };
        shippingAddress.Children.Add(Field(FieldLabel("Street Address"), Input("ShippingLine1", "123 Main Street")));
        shippingAddress.Children.Add(Columns("2*,16,*,16,*",
            At(Field(FieldLabel("City"), Input("ShippingCity", "City")), 0),
            At(Field(FieldLabel("State"), Input("ShippingState", "ST")), 2),
            At(Field(FieldLabel("ZIP"), Input("ShippingPostalCode", "12345")), 4)));

        // AcceptsReturn lets Enter add a new line, and wrapping together with MinHeight 80 lets
        // the box grow with its text inside the scrolling body.
        var notes = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 80,
            FontSize = 14,
            Padding = InputPadding,
            Watermark = "Additional notes about this customer...",
            [!TextBox.TextProperty] = new Binding("Notes")
        };

        var errorMessage = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            [!TextBlock.TextProperty] = new Binding("ErrorMessage")
        };
        SetResource(errorMessage, TextBlock.ForegroundProperty, "SemanticErrorBrush");

        // This banner covers dialog-wide errors (ErrorMessage and HasError), separate from the
        // per-field NameError and EmailError texts in the left column.
        var errorBanner = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12),
            Child = errorMessage,
            [!Visual.IsVisibleProperty] = new Binding("HasError")
        };
        SetResource(errorBanner, Border.BackgroundProperty, "SemanticErrorMutedBrush");
        SetResource(errorBanner, Border.BorderBrushProperty, "SemanticErrorBrush");

        var rightColumn = At(new StackPanel { Spacing = 20 }, 2);
        rightColumn.Children.AddRange(new Control[]
        {
            SectionHeader("PAYMENT TERMS", false),
            Columns("*,16,Auto",
                At(Field(FieldLabel("Default Payment Terms"), termsPicker), 0),
                daysField),
            SectionHeader("SHIPPING ADDRESS", true),
            sameAsBillingCard,
            shippingAddress,
            SectionHeader("NOTES", true),
            notes,
            errorBanner
        });

        var content = new StackPanel { Margin = new Thickness(24, 20, 24, 24) };
        content.Children.Add(Columns("*,24,*", leftColumn, rightColumn));

        // With horizontal scrolling disabled, the content is held to the viewport width, so the
        // star columns divide that width and wrapped text wraps instead of widening the page. Only
        // vertical scrolling appears, and only when it is needed.
        var body = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = content
        };
        Grid.SetRow(body, 1);
        return body;
    }

    /// <summary>
    /// In "*,Auto,Auto", column 0 is left empty and takes the spare width, which pushes Cancel
    /// (column 1) and Save (column 2) to the right edge. Cancel's right margin of 12 separates the
    /// two.
    /// </summary>
    private static Border BuildFooter()
    {
        var cancelButton = At(new Button
        {
            Content = "Cancel",
            Padding = new Thickness(24, 10, 24, 10),
            MinWidth = 100,
            Margin = new Thickness(0, 0, 12, 0),
            [!Button.CommandProperty] = new Binding("CancelCommand")
        }, 1);
        AutomationProperties.SetAutomationId(cancelButton, "CustomerEditorDialogCancelButton");

        var saveContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // The spinner sits beside the label rather than replacing it, so the button keeps its text
        // while IsLoading is true.
        saveContent.Children.Add(new FAProgressRing
        {
            Width = 16,
            Height = 16,
            IsIndeterminate = true,
            [!Visual.IsVisibleProperty] = new Binding("IsLoading")
        });
        saveContent.Children.Add(new TextBlock
        {
            Text = "Save",
            [!Visual.IsVisibleProperty] = new Binding("IsEditing")
        });
        // Save and Create are both present and bound to opposite values of IsEditing, so exactly
        // one label shows. The "!" prefix negates the bound value.
        saveContent.Children.Add(new TextBlock
        {
            Text = "Create",
            [!Visual.IsVisibleProperty] = new Binding("!IsEditing")
        });

        // Enablement comes from IsValid through a direct binding on IsEnabled, in addition to
        // whatever the bound SaveCommand reports.
        var saveButton = At(new Button
        {
            Padding = new Thickness(24, 10, 24, 10),
            MinWidth = 120,
            CornerRadius = new CornerRadius(6),
            Content = saveContent,
            [!Button.CommandProperty] = new Binding("SaveCommand"),
            [!InputElement.IsEnabledProperty] = new Binding("IsValid")
        }, 2);
        // The accent background is paired with the inverse text brush, which keeps the label
        // readable on the filled button.
        SetResource(saveButton, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
        SetResource(saveButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        AutomationProperties.SetAutomationId(saveButton, "CustomerEditorDialogSaveButton");

        var footer = new Border
        {
            Padding = new Thickness(24, 16, 24, 16),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = Columns("*,Auto,Auto", cancelButton, saveButton)
        };
        SetResource(footer, Border.BorderBrushProperty, "BorderDefaultBrush");
        SetResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        Grid.SetRow(footer, 2);
        return footer;
    }

    /// <summary>
    /// Binds the property to a DynamicResourceExtension rather than reading the resource once, so
    /// the value is looked up by key in the control's resource scope and follows later changes to
    /// that resource.
    /// </summary>
    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
        => target.Bind(property, new DynamicResourceExtension(key));

    /// <summary>
    /// Returns the same control so the column can be set inline inside an initializer or argument
    /// list. The attached value only has an effect once the control is placed in a Grid.
    /// </summary>
    private static T At<T>(T control, int column) where T : Control
    {
        Grid.SetColumn(control, column);
        return control;
    }

    /// <summary>
    /// Adds the children in the order given. A child that was not passed through At keeps the
    /// default column 0.
    /// </summary>
    private static Grid Columns(string definitions, params Control[] children)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(definitions) };
        grid.Children.AddRange(children);
        return grid;
    }

    /// <summary>
    /// Stacks a label, its input and an optional error text vertically, 6 pixels apart.
    /// </summary>
    private static StackPanel Field(params Control[] children)
    {
        var field = new StackPanel { Spacing = 6 };
        field.Children.AddRange(children);
        return field;
    }

    /// <summary>
    /// With spaced set to true, the 12-pixel top margin adds to the parent panel's 20-pixel
    /// spacing, giving 32 pixels above a later section. The first header in each column passes
    /// false so it stays flush with the top.
    /// </summary>
    private static TextBlock SectionHeader(string text, bool spaced)
    {
        var header = new TextBlock
        {
            Text = text,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 1
        };
        if (spaced)
        {
            header.Margin = new Thickness(0, 12, 0, 0);
        }
        SetResource(header, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        return header;
    }

    private static TextBlock FieldLabel(string text)
    {
        var label = new TextBlock
        {
            Text = text,
            FontSize = 13,
            FontWeight = FontWeight.Medium
        };
        SetResource(label, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return label;
    }

    /// <summary>
    /// TextBox.Text binds two-way by default in Avalonia, so the Binding needs no Mode and edits
    /// flow back to the property at path.
    /// </summary>
    private static TextBox Input(string path, string watermark, string? automationId = null)
    {
        var input = new TextBox
        {
            Watermark = watermark,
            FontSize = 14,
            Padding = InputPadding,
            [!TextBox.TextProperty] = new Binding(path)
        };
        // A null automationId leaves the automation property unset and skips the call entirely.
        if (automationId != null)
        {
            AutomationProperties.SetAutomationId(input, automationId);
        }
        return input;
    }

    /// <summary>
    /// The same path feeds both the text and its visibility. StringConverters.IsNotNullOrEmpty
    /// hides the block when the message is null or "", so a field without an error shows no empty
    /// line.
    /// </summary>
    private static TextBlock ErrorText(string path)
    {
        var error = new TextBlock
        {
            FontSize = 12,
            [!TextBlock.TextProperty] = new Binding(path),
            [!Visual.IsVisibleProperty] = new Binding(path) { Converter = StringConverters.IsNotNullOrEmpty }
        };
        SetResource(error, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        return error;
    }
}
