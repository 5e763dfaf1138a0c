/*
 * Avalonia user control for showing a suggested category with its confidence and reason, plus
 * accept and reject commands that a parent view can bind. Each property is a thin wrapper over
 * GetValue and SetValue on its registered styled property, so bindings and styles go through
 * Avalonia's property system. The constructor loads the control's XAML layout.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class AISuggestionBadge : UserControl
{
    /// <summary>
    /// No default is given at registration, so this string reads null until it is set or bound.
    /// </summary>
    public static readonly StyledProperty<string> SuggestedCategoryProperty =
        AvaloniaProperty.Register<AISuggestionBadge, string>(nameof(SuggestedCategory));

    /// <summary>
    /// Defaults to 0.0, and this class enforces no range on the value.
    /// </summary>
    public static readonly StyledProperty<double> ConfidenceProperty =
        AvaloniaProperty.Register<AISuggestionBadge, double>(nameof(Confidence));

    public static readonly StyledProperty<string> ReasonProperty =
        AvaloniaProperty.Register<AISuggestionBadge, string>(nameof(Reason));

    /// <summary>
    /// Both command properties default to null when nothing is bound.
    /// </summary>
    public static readonly StyledProperty<ICommand> AcceptCommandProperty =
        AvaloniaProperty.Register<AISuggestionBadge, ICommand>(nameof(AcceptCommand));

    public static readonly StyledProperty<ICommand> RejectCommandProperty =
        AvaloniaProperty.Register<AISuggestionBadge, ICommand>(nameof(RejectCommand));

    public string SuggestedCategory
    {
        get => GetValue(SuggestedCategoryProperty);
        set => SetValue(SuggestedCategoryProperty, value);
    }

    public double Confidence
    {
        get => GetValue(ConfidenceProperty);
        set => SetValue(ConfidenceProperty, value);
    }

    public string Reason
    {
        get => GetValue(ReasonProperty);
        set => SetValue(ReasonProperty, value);
    }

    public ICommand AcceptCommand
    {
        get => GetValue(AcceptCommandProperty);
        set => SetValue(AcceptCommandProperty, value);
    }

    public ICommand RejectCommand
    {
        get => GetValue(RejectCommandProperty);
        set => SetValue(RejectCommandProperty, value);
    }

    public AISuggestionBadge()
    {
        // Loads the paired XAML layout for this control.
        InitializeComponent();
    }
}
