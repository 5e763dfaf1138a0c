/*
 * Declares a reusable wizard dialog control whose whole public surface is a set of Avalonia styled
 * properties: title, width, step list, current step content, navigation flags and commands, and
 * loading and error state. Each CLR property is a thin wrapper over GetValue/SetValue on its
 * registered styled property, so values can come from bindings, styles or code, and changes raise
 * Avalonia property notifications. The shell holds no navigation logic itself. The owner supplies
 * the back, next, cancel, close and dismiss-error commands and sets flags such as IsLoading and
 * HasError. The constructor loads the markup and gives each instance its own empty step list.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Shared wizard shell control. Presents a consistent modal dialog
/// experience with step indicators, content area, and standardized navigation buttons.
/// </summary>
public partial class WizardShell : UserControl
{
    #region Avalonia Properties

    /// <summary>
    /// The second argument to Register is the default value, used until a binding, style or setter
    /// supplies another; here the title reads "Wizard".
    /// </summary>
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<WizardShell, string>(nameof(Title), "Wizard");

    /// <summary>
    /// Stored as a double because Avalonia layout sizes are doubles; the default is 720.
    /// </summary>
    public static readonly StyledProperty<double> DialogWidthProperty =
        AvaloniaProperty.Register<WizardShell, double>(nameof(DialogWidth), 720);

    public static readonly StyledProperty<bool> ShowStepIndicatorProperty =
        AvaloniaProperty.Register<WizardShell, bool>(nameof(ShowStepIndicator), true);

    /// <summary>
    /// Registered without a default, so the value is null until the constructor assigns a
    /// collection.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<WizardStep>?> StepsProperty =
        AvaloniaProperty.Register<WizardShell, ObservableCollection<WizardStep>?>(nameof(Steps));

    public static readonly StyledProperty<object?> StepContentProperty =
        AvaloniaProperty.Register<WizardShell, object?>(nameof(StepContent));

    public static readonly StyledProperty<string> NextButtonTextProperty =
        AvaloniaProperty.Register<WizardShell, string>(nameof(NextButtonText), "Next");

    /// <summary>
    /// With these defaults, a new shell allows moving forward but not back until the owner changes
    /// them.
    /// </summary>
    public static readonly StyledProperty<bool> CanGoBackProperty =
        AvaloniaProperty.Register<WizardShell, bool>(nameof(CanGoBack), false);

    public static readonly StyledProperty<bool> CanGoNextProperty =
        AvaloniaProperty.Register<WizardShell, bool>(nameof(CanGoNext), true);

    public static readonly StyledProperty<bool> ShowCancelButtonProperty =
        AvaloniaProperty.Register<WizardShell, bool>(nameof(ShowCancelButton), true);

    /// <summary>
    /// The four command properties default to null; this class stores them for binding but never
    /// invokes any of them itself.
    /// </summary>
    public static readonly StyledProperty<ICommand?> BackCommandProperty =
        AvaloniaProperty.Register<WizardShell, ICommand?>(nameof(BackCommand));

    public static readonly StyledProperty<ICommand?> NextCommandProperty =
        AvaloniaProperty.Register<WizardShell, ICommand?>(nameof(NextCommand));

    public static readonly StyledProperty<ICommand?> CancelCommandProperty =
        AvaloniaProperty.Register<WizardShell, ICommand?>(nameof(CancelCommand));

    public static readonly StyledProperty<ICommand?> CloseCommandProperty =
        AvaloniaProperty.Register<WizardShell, ICommand?>(nameof(CloseCommand));

    /// <summary>
    /// IsLoading and LoadingMessage are independent: changing the message does not switch the
    /// loading flag, and the message keeps "Processing..." until replaced.
    /// </summary>
    public static readonly StyledProperty<bool> IsLoadingProperty =
        AvaloniaProperty.Register<WizardShell, bool>(nameof(IsLoading), false);

    public static readonly StyledProperty<string> LoadingMessageProperty =
        AvaloniaProperty.Register<WizardShell, string>(nameof(LoadingMessage), "Processing...");

    /// <summary>
    /// HasError is not derived from ErrorMessage; setting a message leaves HasError false until the
    /// owner sets it too.
    /// </summary>
    public static readonly StyledProperty<bool> HasErrorProperty =
        AvaloniaProperty.Register<WizardShell, bool>(nameof(HasError), false);

    public static readonly StyledProperty<string> ErrorMessageProperty =
        AvaloniaProperty.Register<WizardShell, string>(nameof(ErrorMessage), string.Empty);

    public static readonly StyledProperty<string> ErrorDetailsProperty =
        AvaloniaProperty.Register<WizardShell, string>(nameof(ErrorDetails), string.Empty);

    public static readonly StyledProperty<ICommand?> DismissErrorCommandProperty =
        AvaloniaProperty.Register<WizardShell, ICommand?>(nameof(DismissErrorCommand));

    #endregion

    #region Properties

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public double DialogWidth
    {
        get => GetValue(DialogWidthProperty);
        set => SetValue(DialogWidthProperty, value);
    }

    public bool ShowStepIndicator
    {
        get => GetValue(ShowStepIndicatorProperty);
        set => SetValue(ShowStepIndicatorProperty, value);
    }

    /// <summary>
    /// The getter returns whatever the styled property currently holds, so it is non-null only
    /// while an assigned collection is still in place.
    /// </summary>
    public ObservableCollection<WizardStep> Steps
    {
        get => GetValue(StepsProperty);
        set => SetValue(StepsProperty, value);
    }

    public object? StepContent
    {
        get => GetValue(StepContentProperty);
        set => SetValue(StepContentProperty, value);
    }

    public string NextButtonText
    {
        get => GetValue(NextButtonTextProperty);
        set => SetValue(NextButtonTextProperty, value);
    }

    public bool CanGoBack
    {
        get => GetValue(CanGoBackProperty);
        set => SetValue(CanGoBackProperty, value);
    }

    public bool CanGoNext
    {
        get => GetValue(CanGoNextProperty);
        set => SetValue(CanGoNextProperty, value);
    }

    public bool ShowCancelButton
    {
        get => GetValue(ShowCancelButtonProperty);
        set => SetValue(ShowCancelButtonProperty, value);
    }

    public ICommand? BackCommand
    {
        get => GetValue(BackCommandProperty);
        set => SetValue(BackCommandProperty, value);
    }

    public ICommand? NextCommand
    {
        get => GetValue(NextCommandProperty);
        set => SetValue(NextCommandProperty, value);
    }

    public ICommand? CancelCommand
    {
        get => GetValue(CancelCommandProperty);
        set => SetValue(CancelCommandProperty, value);
    }

    public ICommand? CloseCommand
    {
        get => GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    public bool IsLoading
    {
        get => GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }

    public string LoadingMessage
    {
        get => GetValue(LoadingMessageProperty);
        set => SetValue(LoadingMessageProperty, value);
    }

    public bool HasError
    {
        get => GetValue(HasErrorProperty);
        set => SetValue(HasErrorProperty, value);
    }

    public string ErrorMessage
    {
        get => GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    public string ErrorDetails
    {
        get => GetValue(ErrorDetailsProperty);
        set => SetValue(ErrorDetailsProperty, value);
    }

    public ICommand? DismissErrorCommand
    {
        get => GetValue(DismissErrorCommandProperty);
        set => SetValue(DismissErrorCommandProperty, value);
    }

    #endregion

    public WizardShell()
    {
        // Loads the control's XAML before any property is set here.
        InitializeComponent();
        // Assigning a new ObservableCollection per instance, rather than a default in Register,
        // keeps shells from sharing one list; a registered default would be a single object seen
        // by every WizardShell.
        Steps = [];
    }
}
