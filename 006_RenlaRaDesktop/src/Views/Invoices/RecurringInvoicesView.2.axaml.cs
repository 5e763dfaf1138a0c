/*
 * Code-behind for the recurring invoices list: it reacts to clicks on schedule rows and builds
 * schedule cards in code. Each handler reads the clicked control's RecurringScheduleViewModel from
 * its DataContext. It then opens a dialog or sends a MediatR pause or resume command, and
 * refreshes the list through the parent RecurringInvoicesListViewModel. BuildScheduleCard builds
 * one card from relative bindings and dynamic theme resources, using the small static helpers at
 * the end to share that setup.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using MediatR;
using RenlaRa.Application.Features.Invoices.RecurringInvoices;
using RenlaRa.Application.Reports;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Invoices;
using RenlaRa.Desktop.Views.Dialogs;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class RecurringInvoicesView : UserControl
{
    private readonly IMediator? _mediator;
    private readonly IInvoicePdfGenerator? _pdfGenerator;

    /// <summary>
    /// With this constructor _mediator stays null, so every handler below skips its work.
    /// </summary>
    public RecurringInvoicesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so InitializeComponent runs before the services are
    /// stored.
    /// </summary>
    public RecurringInvoicesView(IMediator mediator, IInvoicePdfGenerator pdfGenerator) : this()
    {
        _mediator = mediator;
        _pdfGenerator = pdfGenerator;
    }

    /// <summary>
    /// Opens the generated-invoices dialog for the schedule whose row holds the clicked button, and
    /// waits for it to close.
    /// </summary>
    private async void OnViewGenerated(object? sender, System.EventArgs e)
    {
        if (sender is Button { DataContext: RecurringScheduleViewModel schedule } && _mediator != null)
        {
            // GetTopLevel returns null when the view is not attached; the cast also gives null
            // when the host is not a Window. In both cases no dialog can have an owner, so the
            // handler returns.
            var parentWindow = TopLevel.GetTopLevel(this) as Window;
            if (parentWindow == null) return;

            var dialog = new GeneratedInvoicesDialog(_mediator, _pdfGenerator, schedule.Id, schedule.Name);
            await dialog.ShowDialog(parentWindow);
        }
    }

    /// <summary>
    /// Opens the schedule editor. The list is reloaded only when the dialog closes with true, so a
    /// cancelled edit leaves the current list untouched.
    /// </summary>
    private async void OnEdit(object? sender, System.EventArgs e)
    {
        if (sender is Button { DataContext: RecurringScheduleViewModel schedule } && _mediator != null)
        {
            var parentWindow = TopLevel.GetTopLevel(this) as Window;
            if (parentWindow == null) return;

            var dialog = new RecurringInvoiceDialog(_mediator, schedule.Id);
            var result = await dialog.ShowDialog<bool>(parentWindow);
            if (result)
            {
                // Reload list
                if (DataContext is RecurringInvoicesListViewModel vm)
                {
                    await vm.LoadSchedulesCommand.ExecuteAsync(null);
                }
            }
        }
    }

    /// <summary>
    /// Pause and resume send their command and await it before reloading, so the reload reads the
    /// changed state.
    /// </summary>
    private async void OnPause(object? sender, System.EventArgs e)
    {
        if (sender is Button { DataContext: RecurringScheduleViewModel schedule } && _mediator != null)
        {
            await _mediator.Send(new PauseSchedule.Command(schedule.Id));
            if (DataContext is RecurringInvoicesListViewModel vm)
            {
                await vm.LoadSchedulesCommand.ExecuteAsync(null);
            }
        }
    }

    private async void OnResume(object? sender, System.EventArgs e)
    {
        if (sender is Button { DataContext: RecurringScheduleViewModel schedule } && _mediator != null)
        {
            await _mediator.Send(new ResumeSchedule.Command(schedule.Id));
            if (DataContext is RecurringInvoicesListViewModel vm)
            {
                await vm.LoadSchedulesCommand.ExecuteAsync(null);
            }
        }
    }

    /// <summary>
    /// Matches Border rather than Button, because the card built in BuildScheduleCard attaches this
    /// handler to its root Border.
    /// </summary>
    private async void OnScheduleCardPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border { DataContext: RecurringScheduleViewModel schedule } && _mediator != null)
        {
            var parentWindow = TopLevel.GetTopLevel(this) as Window;
            if (parentWindow == null) return;

            var dialog = new GeneratedInvoicesDialog(_mediator, _pdfGenerator, schedule.Id, schedule.Name);
            await dialog.ShowDialog(parentWindow);
        }
    }

    /// <summary>
    /// Every binding here is a relative path, so the card shows the schedule given to its
    /// DataContext. Without a RecurringScheduleViewModel there, the paths have nothing to resolve
    /// and the card press does nothing.
    /// </summary>
    private Control BuildScheduleCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // Dynamic resource bindings make the card follow theme changes after it is built.
        BindResource(card, Border.BackgroundProperty, "BackgroundElevatedBrush");
        BindResource(card, Border.BorderBrushProperty, "BorderMutedBrush");
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");
        card.PointerPressed += OnScheduleCardPressed;
        // The style sits in the card's own Styles, so it applies only to Borders inside this card
        // while they are in the :pointerover state.
        card.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush"))
            }
        });

        // Column layout: 0 status indicator, 1 details taking the remaining width, 2 next date, 3
        // amount, 4 action buttons.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto")
        };
        card.Child = grid;

        // Status indicator
        var indicator = new Panel
        {
            Width = 48,
            Height = 48,
            Margin = new Thickness(0, 0, 16, 0)
        };
        Grid.SetColumn(indicator, 0);

        // The circle and the three icons share one Panel, so the icons overlap the circle's
        // centre. Each icon is shown only when its own flag on the view model is true.
        var circle = new Ellipse { Width = 48, Height = 48 };
        circle.Bind(Shape.FillProperty, StatusColorBinding());
        indicator.Children.Add(circle);
        indicator.Children.Add(StatusIcon((Symbol)593, "IsActive"));
        indicator.Children.Add(StatusIcon((Symbol)208, "IsPaused"));
        indicator.Children.Add(StatusIcon((Symbol)81, "IsCompleted"));
        grid.Children.Add(indicator);

        // Name, status and details
        var details = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 4
        };
        Grid.SetColumn(details, 1);

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12
        };
        var name = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.SemiBold
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        BindResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        header.Children.Add(name);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 2, 8, 2)
        };
        // The badge uses the same status colour as the indicator circle, through a separate
        // MultiBinding instance.
        badge.Bind(Border.BackgroundProperty, StatusColorBinding());
        var badgeText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Medium
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("StatusDisplay"));
        BindResource(badgeText, TextBlock.ForegroundProperty, "TextInverseBrush");
        badge.Child = badgeText;
        header.Children.Add(badge);
        details.Children.Add(header);

        var info = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16
        };
        var customer = new TextBlock { FontSize = 14 };
        customer.Bind(TextBlock.TextProperty, new Binding("CustomerName"));
        BindResource(customer, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        info.Children.Add(customer);

        // The frequency and occurrences texts are separate Runs inside one TextBlock, so both keep
        // their own binding and share one font and brush.
        var schedule = new TextBlock { FontSize = 13 };
        BindResource(schedule, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        var frequency = new Run();
        frequency.Bind(Run.TextProperty, new Binding("FrequencyDisplay"));
        schedule.Inlines!.Add(frequency);
        schedule.Inlines.Add(" ");
        schedule.Inlines.Add(new Run { Text = " - " });
        schedule.Inlines.Add(" ");
        var occurrences = new Run();
        occurrences.Bind(Run.TextProperty, new Binding("OccurrencesDisplay"));
        schedule.Inlines.Add(occurrences);
        info.Children.Add(schedule);
        details.Children.Add(info);
        grid.Children.Add(details);

        // Next run date
        var next = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(next, 2);
        // The leading "!" negates the bound value, so the next run date is hidden once the
        // schedule is completed.
        next.Bind(IsVisibleProperty, new Binding("!IsCompleted"));

        var nextLabel = new TextBlock
        {
            Text = "Next",
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        BindResource(nextLabel, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        next.Children.Add(nextLabel);

        var nextDate = new TextBlock
        {
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        nextDate.Bind(TextBlock.TextProperty, new Binding("NextInvoiceDateDisplay"));
        BindResource(nextDate, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        next.Children.Add(nextDate);
        grid.Children.Add(next);

        // Amount
        var amount = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0),
            MinWidth = 100
        };
        Grid.SetColumn(amount, 3);

        var total = new TextBlock
        {
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        total.Bind(TextBlock.TextProperty, new Binding("TotalDisplay"));
        // The font is looked up once, while the card is built, and does not follow later resource
        // changes. A FontFamily resource is used as it is, and a string is treated as a family
        // name. With any other value, or no resource, the default font stays.
        if (this.TryFindResource("MonospaceFont", out var font))
        {
            if (font is FontFamily fontFamily)
                total.FontFamily = fontFamily;
            else if (font is string fontName)
                total.FontFamily = new FontFamily(fontName);
        }
        BindResource(total, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        amount.Children.Add(total);

        var currency = new TextBlock
        {
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        currency.Bind(TextBlock.TextProperty, new Binding("CurrencyCode"));
        BindResource(currency, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        amount.Children.Add(currency);
        grid.Children.Add(amount);

        // Actions
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        Grid.SetColumn(actions, 4);
        // Passing a null visibility path keeps View Generated always visible. Edit, Pause and
        // Resume are shown by their Can flags.
        actions.Children.Add(ActionButton("ViewGeneratedCommand", "View Generated", (Symbol)1337, null, null));
        actions.Children.Add(ActionButton("EditCommand", "Edit", (Symbol)126, "CanEdit", null));
        actions.Children.Add(ActionButton("PauseCommand", "Pause", (Symbol)208, "CanPause", "SemanticWarningBrush"));
        actions.Children.Add(ActionButton("ResumeCommand", "Resume", (Symbol)234, "CanResume", "SemanticSuccessBrush"));
        grid.Children.Add(actions);

        return card;
    }

    /// <summary>
    /// Puts the Status value through RecurringStatusColorConverter. Each call returns a new
    /// MultiBinding, so the circle and the badge do not share one binding object.
    /// </summary>
    private static MultiBinding StatusColorBinding() => new()
    {
        Converter = RecurringStatusColorConverter.Instance,
        Bindings = { new Binding("Status") }
    };

    /// <summary>
    /// Status icon sized to sit centred in the 48-unit circle, drawn in the inverse text brush so
    /// it shows against the status colour.
    /// </summary>
    private static SymbolIcon StatusIcon(Symbol symbol, string visibilityPath)
    {
        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(icon, FAIconElement.ForegroundProperty, "TextInverseBrush");
        icon.Bind(IsVisibleProperty, new Binding(visibilityPath));
        return icon;
    }

    /// <summary>
    /// Transparent icon-only button whose Command is bound by name on the schedule. The tooltip
    /// gives the text label. With a null iconBrushKey the icon keeps its inherited foreground.
    /// </summary>
    private static Button ActionButton(string commandPath, string toolTip, Symbol symbol, string? visibilityPath, string? iconBrushKey)
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8)
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        ToolTip.SetTip(button, toolTip);
        if (visibilityPath != null)
            button.Bind(IsVisibleProperty, new Binding(visibilityPath));

        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = 16
        };
        if (iconBrushKey != null)
            BindResource(icon, FAIconElement.ForegroundProperty, iconBrushKey);
        button.Content = icon;
        return button;
    }

    /// <summary>
    /// Binding through DynamicResourceExtension resolves the key from the target's position in the
    /// tree and updates when the resource changes, such as on a theme switch.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target.Bind(property, new DynamicResourceExtension(key));
    }
}
