/*
 * Builds service cards in code and turns presses on them into calls on the view's
 * ServicesViewModel. Each card takes its text and flags from bindings on its data context, and its
 * colours and radius from theme resources looked up by key. A press anywhere on a card climbs the
 * visual tree to a Border whose data context is a Service and runs the set-active command with it.
 * The edit and duplicate buttons instead find the enclosing ServicesView and pass their own
 * Service to the view model's async methods. The highlight comes from a "selected" class that
 * follows the data context's IsSelected.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Domain.Entities;

namespace RenlaRa.Desktop.Views.Services;

/// <summary>
/// Service catalogue. Each service is rendered as a clickable card showing an icon, name,
/// category, status, description and details, with edit and duplicate buttons.
/// The selected card is highlighted. Click a service to set it as the active one.
/// </summary>
public partial class ServicesView : UserControl
{
    public ServicesView()
    {
        // Loads the markup-defined content of this view; must run before anything reads named
        // parts or resources of the view.
        InitializeComponent();
    }

    /// <summary>
    /// Builds a single service card: icon, name with category and status chips,
    /// description, details line, a right-aligned note and the edit / duplicate buttons.
    /// </summary>
    private Control BuildServiceCard()
    {
        var card = new Border
        {
            Padding = new Thickness(16),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // These defaults are set at style priority rather than as local values; a local value
        // would outrank the "selected" and pointer-over style setters below, so the highlight and
        // hover colours would never show.
        card.SetValue(Border.BorderThicknessProperty, new Thickness(1), BindingPriority.Style);
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("BackgroundElevatedBrush"), BindingPriority.Style);
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("BorderMutedBrush"), BindingPriority.Style);
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");
        // Direct plus Bubble lets presses on any child (icon, texts, chips) reach this handler as
        // they bubble up to the card.
        card.AddHandler(PointerPressedEvent, OnServiceCardPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // Adds or removes the "selected" class as the bound IsSelected value changes, which
        // switches the style registered just below.
        card.BindClass("selected", new Binding("IsSelected"), null!);

        card.Styles.Add(new Style(x => x.OfType<Border>().Class("selected"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryMutedBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("AccentPrimaryBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(2))
            }
        });
        // Only the background changes on hover; the selected style's accent border and 2-pixel
        // thickness stay in place.
        card.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush"))
            }
        });

        // Columns are icon, details (takes the remaining width), usage note, then action buttons.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
        card.Child = grid;

        // Icon
        var avatar = new Panel { Width = 48, Height = 48, Margin = new Thickness(0, 0, 16, 0) };
        Grid.SetColumn(avatar, 0);
        grid.Children.Add(avatar);

        var circle = new Ellipse { Width = 48, Height = 48 };
        BindResource(circle, Shape.FillProperty, "AccentPrimaryMutedBrush");
        avatar.Children.Add(circle);

        var glyph = new TextBlock
        {
            FontSize = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        glyph.Bind(TextBlock.TextProperty, new Binding("IconGlyph"));
        SetFontFromResource(glyph, "SymbolThemeFontFamily");
        BindResource(glyph, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        avatar.Children.Add(glyph);

        // Details
        var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 4 };
        Grid.SetColumn(details, 1);
        grid.Children.Add(details);

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(header);

        var name = new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        BindResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        header.Children.Add(name);

        var categoryChip = new Border { CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 2) };
        BindResource(categoryChip, Border.BackgroundProperty, "AccentSecondaryBrush");
        var category = new TextBlock { FontSize = 11, FontWeight = FontWeight.Medium };
        category.Bind(TextBlock.TextProperty, new Binding("Category"));
        BindResource(category, TextBlock.ForegroundProperty, "TextOnAccentSecondaryBrush");
        categoryChip.Child = category;
        header.Children.Add(categoryChip);

        var inactiveChip = new Border { CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 2) };
        BindResource(inactiveChip, Border.BackgroundProperty, "TextTertiaryBrush");
        // The "!" prefix negates the bound value, so the chip shows only while IsActive is false.
        inactiveChip.Bind(IsVisibleProperty, new Binding("!IsActive"));
        var inactive = new TextBlock { Text = "Inactive", FontSize = 11, FontWeight = FontWeight.Medium };
        BindResource(inactive, TextBlock.ForegroundProperty, "BackgroundElevatedBrush");
        inactiveChip.Child = inactive;
        header.Children.Add(inactiveChip);

        var description = new TextBlock
        {
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 400
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        BindResource(description, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // Hides the description when it is null or empty, so the details stack keeps no blank line
        // or extra spacing for it.
        description.Bind(IsVisibleProperty, new Binding("Description") { Converter = StringConverters.IsNotNullOrEmpty });
        details.Children.Add(description);

        var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(meta);

        var price = new TextBlock { FontSize = 13, FontWeight = FontWeight.Medium };
        price.Bind(TextBlock.TextProperty, new Binding("PriceText"));
        SetFontFromResource(price, "MonospaceFont");
        BindResource(price, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        meta.Children.Add(price);

        // Plain separator between the price and duration texts.
        var bullet = new TextBlock { Text = "•" };
        BindResource(bullet, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        meta.Children.Add(bullet);

        var duration = new TextBlock { FontSize = 13 };
        duration.Bind(TextBlock.TextProperty, new Binding("DurationText"));
        BindResource(duration, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        meta.Children.Add(duration);

        // Right-aligned note
        var notePanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(notePanel, 2);
        grid.Children.Add(notePanel);

        var note = new TextBlock { FontSize = 13, HorizontalAlignment = HorizontalAlignment.Right };
        note.Bind(TextBlock.TextProperty, new Binding("UsageText"));
        BindResource(note, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        notePanel.Children.Add(note);

        // Actions
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        Grid.SetColumn(actions, 3);
        grid.Children.Add(actions);

        var editButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = Symbol.Edit, FontSize = 16 }
        };
        ToolTip.SetTip(editButton, "Edit");
        // Button.Click is raised on the button itself, so Direct routing is what delivers it here;
        // the handler resolves the service from the button's inherited data context.
        editButton.AddHandler(Button.ClickEvent, OnEditButtonClick, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        actions.Children.Add(editButton);

        var duplicateButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = Symbol.Copy, FontSize = 16 }
        };
        ToolTip.SetTip(duplicateButton, "Duplicate");
        duplicateButton.AddHandler(Button.ClickEvent, OnDuplicateButtonClick, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        actions.Children.Add(duplicateButton);

        return card;
    }

    private static void BindResource(StyledElement element, AvaloniaProperty property, string key)
    {
        // Binds to the resource as an observable, so the property follows later changes to the
        // resource, such as a theme switch, instead of copying its value once.
        element.Bind(property, element.GetResourceObservable(key));
    }

    /// <summary>
    /// A one-time lookup, unlike BindResource: the font is read when the card is built and is not
    /// updated if the resource changes later.
    /// </summary>
    private void SetFontFromResource(TextBlock text, string key)
    {
        object? value = null;
        // Searches from this view first and falls back to the application's resources; if the key
        // is missing or its value is not a FontFamily, the text keeps its inherited font.
        if ((this.TryFindResource(key, out value) || (Application.Current?.TryFindResource(key, out value) ?? false))
            && value is FontFamily family)
        {
            text.FontFamily = family;
        }
    }

    /// <summary>
    /// Handles clicks on service cards. Walks the visual tree up from the click source,
    /// finds the parent Border bound to a service, and makes that service the active one.
    /// </summary>
    private void OnServiceCardPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not ServicesViewModel vm) return;
        if (e.Source is not Visual source) return;

        // Walk up: a click sometimes lands on the inner StackPanel/TextBlock, not the Border itself
        for (Visual? v = source; v is not null; v = v.GetVisualParent())
        {
            // The category and inactive chips are also Borders and inherit the card's Service data
            // context, so the first match may be a chip instead of the card; either way it yields
            // the same service.
            if (v is not Border { DataContext: Service service }) continue;

            // The command is run only if it accepts this service, and the press is marked handled
            // only in that case.
            if (vm.SetActiveCommand.CanExecute(service))
            {
                vm.SetActiveCommand.Execute(service);
                e.Handled = true;
            }
            // Stops at the first Border carrying a Service, so outer Borders are never tried, even
            // when the command refused to run.
            return;
        }
    }

    private async void OnDuplicateButtonClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Both conditions must hold: the button's data context is a Service and an enclosing
        // ServicesView has a ServicesViewModel; otherwise the click does nothing.
        if (sender is Button { DataContext: Service service } button
            && button.FindAncestorOfType<ServicesView>()?.DataContext is ServicesViewModel vm)
        {
            // Async void, so an exception thrown while awaiting is not returned to any caller.
            await vm.DuplicateAsync(service);
            // Set only after the awaited call completes, so it is not in place while the click is
            // still being routed.
            e.Handled = true;
        }
    }

    private async void OnEditButtonClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Resolves the service and view model the same way as the duplicate handler, but starts
        // editing instead of copying.
        if (sender is Button { DataContext: Service service } button
            && button.FindAncestorOfType<ServicesView>()?.DataContext is ServicesViewModel vm)
        {
            await vm.StartEditAsync(service);
            e.Handled = true;
        }
    }
}
