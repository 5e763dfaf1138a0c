/*
 * Shows a transaction's status in the register as a single character, a themed brush and a
 * tooltip, plus a flag for AI-suggested categories. Three styled properties are the inputs. Four
 * read-only direct properties are computed from those inputs each time they are read, with no
 * stored value. OnPropertyChanged ties them together: whenever any input changes, it raises change
 * notifications for every derived property so bindings re-read them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// A compact status indicator for the transaction register.
/// Displays status characters and AI suggestion indicator.
/// </summary>
public partial class TransactionStatusIcon : UserControl
{
    public static readonly StyledProperty<TransactionStatus> StatusProperty =
        AvaloniaProperty.Register<TransactionStatusIcon, TransactionStatus>(
            nameof(Status));

    public static readonly StyledProperty<bool> IsAISuggestedProperty =
        AvaloniaProperty.Register<TransactionStatusIcon, bool>(
            nameof(IsAISuggested));

    public static readonly StyledProperty<bool> IsUncategorizedProperty =
        AvaloniaProperty.Register<TransactionStatusIcon, bool>(
            nameof(IsUncategorized));

    public TransactionStatus Status
    {
        get => GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    public bool IsAISuggested
    {
        get => GetValue(IsAISuggestedProperty);
        set => SetValue(IsAISuggestedProperty, value);
    }

    public bool IsUncategorized
    {
        get => GetValue(IsUncategorizedProperty);
        set => SetValue(IsUncategorizedProperty, value);
    }

    public static readonly DirectProperty<TransactionStatusIcon, string> StatusCharacterProperty =
        AvaloniaProperty.RegisterDirect<TransactionStatusIcon, string>(
            nameof(StatusCharacter),
            o => o.StatusCharacter);

    public static readonly DirectProperty<TransactionStatusIcon, IBrush?> StatusBrushProperty =
        AvaloniaProperty.RegisterDirect<TransactionStatusIcon, IBrush?>(
            nameof(StatusBrush),
            o => o.StatusBrush);

    public static readonly DirectProperty<TransactionStatusIcon, string> StatusTooltipProperty =
        AvaloniaProperty.RegisterDirect<TransactionStatusIcon, string>(
            nameof(StatusTooltip),
            o => o.StatusTooltip);

    public static readonly DirectProperty<TransactionStatusIcon, bool> ShowAISuggestedProperty =
        AvaloniaProperty.RegisterDirect<TransactionStatusIcon, bool>(
            nameof(ShowAISuggested),
            o => o.ShowAISuggested);

    /// <summary>
    /// This property mirrors IsAISuggested and has no backing field, so bindings only see it
    /// through the getter registered above and the notification raised in OnPropertyChanged.
    /// </summary>
    public bool ShowAISuggested => IsAISuggested;

    public string StatusCharacter => GetStatusCharacter();

    /// <summary>
    /// Any status other than the three listed maps to an empty string, so no character is shown.
    /// </summary>
    private string GetStatusCharacter()
    {
        return Status switch
        {
            TransactionStatus.Reconciled => "R",
            TransactionStatus.Cleared => "C",
            TransactionStatus.Pending => "P",
            _ => ""
        };
    }

    public IBrush? StatusBrush => GetStatusBrush();

    /// <summary>
    /// Any status other than the three listed uses the tertiary text brush. A key that is not found
    /// yields null.
    /// </summary>
    private IBrush? GetStatusBrush()
    {
        return Status switch
        {
            TransactionStatus.Reconciled => GetBrush("StatusReconciledBrush"),
            TransactionStatus.Cleared => GetBrush("StatusClearedBrush"),
            TransactionStatus.Pending => GetBrush("StatusPendingBrush"),
            _ => GetBrush("TextTertiaryBrush")
        };
    }

    public string StatusTooltip => GetStatusTooltip();

    /// <summary>
    /// The AI flag takes precedence over the status. For example, a Cleared transaction with
    /// IsAISuggested true shows "AI suggested category", not "Cleared".
    /// </summary>
    private string GetStatusTooltip()
    {
        if (IsAISuggested)
            return "AI suggested category";

        return Status switch
        {
            TransactionStatus.Reconciled => "Reconciled",
            TransactionStatus.Cleared => "Cleared",
            TransactionStatus.Pending => "Pending",
            _ => ""
        };
    }

    /// <summary>
    /// The lookup uses the theme variant active at call time, so the brush follows theme switches
    /// only when the property is read again. The null-forgiving access throws if
    /// Application.Current is null. A resource that exists but is not a brush yields null.
    /// </summary>
    private static IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }

    public TransactionStatusIcon()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The derived properties hold no stored values, so their true old values are unknown. Each one
    /// is raised with a placeholder old value (empty string, null, or the negation of the new bool)
    /// and its freshly computed new value. The placeholder differs from the new value in most
    /// cases, so listeners notice the change.
    /// </summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == StatusProperty ||
            change.Property == IsAISuggestedProperty ||
            change.Property == IsUncategorizedProperty)
        {
            RaisePropertyChanged(ShowAISuggestedProperty, !ShowAISuggested, ShowAISuggested);
            RaisePropertyChanged(StatusCharacterProperty, "", StatusCharacter);
            RaisePropertyChanged(StatusBrushProperty, null, StatusBrush);
            RaisePropertyChanged(StatusTooltipProperty, "", StatusTooltip);
            InvalidateVisual();
        }
    }
}
