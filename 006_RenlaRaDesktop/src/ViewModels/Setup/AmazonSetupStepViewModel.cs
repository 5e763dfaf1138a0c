/*
 * Backs the Amazon matching step of the first-run wizard. The constructor copies choices out of
 * the shared WizardState, and SaveStateAsync copies them back. The slider's 0–2 value maps to
 * AmazonMatchSensitivity in both directions, and any other value reads as Default. Picking
 * UseFrequently shows the matching settings, and moving the slider re-raises change notifications
 * for the two text properties computed from it. EnumBoolConverter lets radio buttons bind to
 * AmazonUsage.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Amazon matching configuration step - first-run wizard.
/// </summary>
public partial class AmazonSetupStepViewModel : ViewModelBase, IWizardStep
{
    private readonly WizardState _state;
    
    [ObservableProperty]
    private AmazonUsageOption _amazonUsage;
    
    [ObservableProperty]
    private bool _showMatchingSettings;
    
    [ObservableProperty]
    private double _sensitivityValue = 1;
    
    /// <summary>
    /// Matches only the exact doubles 0, 1 and 2, so a fractional slider position such as 1.5 falls
    /// through to Default.
    /// </summary>
    public string SensitivityText => SensitivityValue switch
    {
        0 => "Strict",
        1 => "Default",
        2 => "Loose",
        _ => "Default"
    };
    
    public string SensitivityDescription => SensitivityValue switch
    {
        0 => "Only match exact amounts (fewer matches, more accurate)",
        1 => "Allow small price differences (+/- $0.50)",
        2 => "Allow larger differences (for tax, shipping variations)",
        _ => "Allow small price differences (+/- $0.50)"
    };
    
    [ObservableProperty]
    private bool _excludeAwsTransactions = true;
    
    [ObservableProperty]
    private bool _excludePrimeTransactions = true;
    
    [ObservableProperty]
    private bool _autoCreateSplits = true;

    public AmazonSetupStepViewModel(WizardState state)
    {
        _state = state;
        
        // Initialize from state
        if (state.WantsAmazonMatching)
        {
            AmazonUsage = AmazonUsageOption.UseFrequently;
            ShowMatchingSettings = true;
        }
        
        if (state.AmazonSensitivity.HasValue)
        {
            // Enum values outside the three named ones load as 1, the Default position.
            SensitivityValue = state.AmazonSensitivity.Value switch
            {
                AmazonMatchSensitivity.Strict => 0,
                AmazonMatchSensitivity.Default => 1,
                AmazonMatchSensitivity.Loose => 2,
                _ => 1
            };
        }
        
        ExcludeAwsTransactions = state.ExcludeAwsTransactions;
        ExcludePrimeTransactions = state.ExcludePrimeTransactions;
        AutoCreateSplits = state.AutoCreateSplits;
    }

    /// <inheritdoc />
    public Task SaveStateAsync()
    {
        // Any option other than UseFrequently turns matching off.
        _state.WantsAmazonMatching = AmazonUsage == AmazonUsageOption.UseFrequently;
        
        // When matching is off, the sensitivity and exclusion fields in state keep their earlier
        // values instead of being overwritten.
        if (_state.WantsAmazonMatching)
        {
            _state.AmazonSensitivity = SensitivityValue switch
            {
                0 => AmazonMatchSensitivity.Strict,
                1 => AmazonMatchSensitivity.Default,
                2 => AmazonMatchSensitivity.Loose,
                _ => AmazonMatchSensitivity.Default
            };
            
            _state.ExcludeAwsTransactions = ExcludeAwsTransactions;
            _state.ExcludePrimeTransactions = ExcludePrimeTransactions;
            _state.AutoCreateSplits = AutoCreateSplits;
        }
        
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Handles Amazon usage selection changes.
    /// </summary>
    partial void OnAmazonUsageChanged(AmazonUsageOption value)
    {
        ShowMatchingSettings = value == AmazonUsageOption.UseFrequently;
    }
    
    /// <summary>
    /// Handles sensitivity slider value changes.
    /// </summary>
    partial void OnSensitivityValueChanged(double value)
    {
        // SensitivityText and SensitivityDescription are computed rather than generated
        // properties, so without these calls bound labels would keep showing the old wording.
        OnPropertyChanged(nameof(SensitivityText));
        OnPropertyChanged(nameof(SensitivityDescription));
    }
}

/// <summary>
/// Converter for enum to bool binding in radio buttons.
/// </summary>
public class EnumBoolConverter : Avalonia.Data.Converters.IValueConverter
{
    public static readonly EnumBoolConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // A radio button is checked only when the bound value equals its parameter, and null on
        // either side means unchecked.
        if (value == null || parameter == null)
            return false;

        return value.Equals(parameter);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only a check returns the parameter; unchecking yields DoNothing, so the deselected
        // button leaves the source value unchanged.
        if (value is bool b && b && parameter != null)
            return parameter;
        
        return Avalonia.Data.BindingOperations.DoNothing;
    }
}
