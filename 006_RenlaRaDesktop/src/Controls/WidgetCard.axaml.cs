/*
 * A card control that exposes its title, header visibility, header actions, footer, loading flag,
 * error message and body content as styled properties. Two read-only direct properties, HasError
 * and ShowContent, are derived from IsLoading and ErrorMessage. The constructor computes them
 * once. OnPropertyChanged recomputes them whenever either input changes, and raises change
 * notifications so that bound views can switch between the loading, error and content states.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Metadata;

namespace RenlaRa.Desktop.Controls;

public partial class WidgetCard : UserControl
{
    /// <summary>
    /// Backing field for HasError, written only through the private setter so that SetAndRaise
    /// raises the change notification.
    /// </summary>
    private bool _hasError;

    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<WidgetCard, string>(nameof(Title), string.Empty);

    public static readonly StyledProperty<object?> WidgetContentProperty =
        AvaloniaProperty.Register<WidgetCard, object?>(nameof(WidgetContent));

    public static readonly StyledProperty<bool> ShowHeaderProperty =
        AvaloniaProperty.Register<WidgetCard, bool>(nameof(ShowHeader), true);

    public static readonly StyledProperty<object?> HeaderActionsProperty =
        AvaloniaProperty.Register<WidgetCard, object?>(nameof(HeaderActions));

    public static readonly StyledProperty<bool> IsLoadingProperty =
        AvaloniaProperty.Register<WidgetCard, bool>(nameof(IsLoading), false);

    public static readonly StyledProperty<string?> ErrorMessageProperty =
        AvaloniaProperty.Register<WidgetCard, string?>(nameof(ErrorMessage));

    public static readonly StyledProperty<object?> FooterProperty =
        AvaloniaProperty.Register<WidgetCard, object?>(nameof(Footer));

    /// <summary>
    /// Registered with a getter only, so this value cannot be set from outside the class or from
    /// styles.
    /// </summary>
    public static readonly DirectProperty<WidgetCard, bool> HasErrorProperty =
        AvaloniaProperty.RegisterDirect<WidgetCard, bool>(nameof(HasError), o => o.HasError);

    public static readonly DirectProperty<WidgetCard, bool> ShowContentProperty =
        AvaloniaProperty.RegisterDirect<WidgetCard, bool>(nameof(ShowContent), o => o.ShowContent);

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool ShowHeader
    {
        get => GetValue(ShowHeaderProperty);
        set => SetValue(ShowHeaderProperty, value);
    }
    
    public object? HeaderActions
    {
        get => GetValue(HeaderActionsProperty);
        set => SetValue(HeaderActionsProperty, value);
    }
    
    public bool IsLoading
    {
        get => GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }
    
    public string? ErrorMessage
    {
        get => GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }
    
    public object? Footer
    {
        get => GetValue(FooterProperty);
        set => SetValue(FooterProperty, value);
    }

    /// <summary>
    /// This makes WidgetContent the property that receives child content written inside the element
    /// in XAML.
    /// </summary>
    [Content]
    public object? WidgetContent
    {
        get => GetValue(WidgetContentProperty);
        set => SetValue(WidgetContentProperty, value);
    }

    public bool HasError
    {
        get => _hasError;
        private set => SetAndRaise(HasErrorProperty, ref _hasError, value);
    }

    /// <summary>
    /// Starts true, which matches the defaults of no loading and no error message.
    /// </summary>
    private bool _showContent = true;
    public bool ShowContent
    {
        get => _showContent;
        private set => SetAndRaise(ShowContentProperty, ref _showContent, value);
    }

    public WidgetCard()
    {
        InitializeComponent();
        UpdateComputedProperties();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Only these two properties feed the derived values, so changes to other properties skip
        // the recomputation.
        if (change.Property == IsLoadingProperty || change.Property == ErrorMessageProperty)
        {
            UpdateComputedProperties();
        }
    }

    private void UpdateComputedProperties()
    {
        // An empty string counts as no error, so an ErrorMessage of "" gives HasError false.
        HasError = !string.IsNullOrEmpty(ErrorMessage);
        // HasError must be set first so that this line reads the fresh value. For example,
        // IsLoading false with ErrorMessage "Timeout" gives HasError true and ShowContent false.
        ShowContent = !IsLoading && !HasError;
    }
}
