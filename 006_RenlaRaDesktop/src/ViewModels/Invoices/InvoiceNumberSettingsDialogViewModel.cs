/*
 * Edits invoice numbering settings in a dialog, validating the prefix and next number as they
 * change and raising a change notice for the preview whenever a value that shapes it changes.
 * Property change hooks call the validators, which set the error strings and raise IsValid, and
 * then UpdatePreview raises NumberPreview. Save revalidates and passes a new settings object to
 * OnSaved only when both error strings are empty; Cancel only invokes OnCancelled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class InvoiceNumberSettingsDialogViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _prefix = "INV-";

    [ObservableProperty]
    private int _nextNumber = 1;

    [ObservableProperty]
    private int _paddingDigits = 5;

    [ObservableProperty]
    private bool _includeYear;

    [ObservableProperty]
    private string _yearFormat = "yyyy";

    [ObservableProperty]
    private bool _resetYearly;

    [ObservableProperty]
    private string? _prefixError;

    [ObservableProperty]
    private string? _nextNumberError;

    /// <summary>
    /// Gets the year format options.
    /// </summary>
    public IReadOnlyList<string> YearFormatOptions { get; } = new[]
    {
        "yyyy", // 2026
        "yy"    // 26
    };

    /// <summary>
    /// Gets the padding digit options.
    /// </summary>
    public IReadOnlyList<int> PaddingDigitOptions { get; } = new[]
    {
        3, // 001
        4, // 0001
        5, // 00001
        6  // 000001
    };

    /// <summary>
    /// Gets a preview of what the next invoice number will look like.
    /// </summary>
    public string NumberPreview
    {
        get
        {
            // PadLeft never truncates, so 1234567 with 5 digits stays "1234567"; for example,
            // Prefix "INV-", NextNumber 42 and PaddingDigits 5 without the year give "INV-00042".
            var numberPart = NextNumber.ToString().PadLeft(PaddingDigits, '0');
            // The year comes from today's date, so with "yy" the example above becomes
            // "INV-26-00042" in 2026, with the hyphen added after the year.
            var yearPart = IncludeYear ? DateTime.Today.ToString(YearFormat) + "-" : "";
            return Prefix + yearPart + numberPart;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the settings are valid.
    /// </summary>
    public bool IsValid => string.IsNullOrEmpty(PrefixError) && string.IsNullOrEmpty(NextNumberError);

    /// <summary>
    /// Gets or sets the save action.
    /// </summary>
    public Action<InvoiceNumberSettings>? OnSaved { get; set; }

    /// <summary>
    /// Gets or sets the cancel action.
    /// </summary>
    public Action? OnCancelled { get; set; }

    public InvoiceNumberSettingsDialogViewModel()
    {
    }

    /// <summary>
    /// Loads settings from an existing settings object.
    /// </summary>
    public void LoadSettings(InvoiceNumberSettings settings)
    {
        // Each assignment runs its change hook only if the value differs from the current one, so
        // a loaded value equal to the default is not validated here.
        Prefix = settings.Prefix;
        NextNumber = settings.NextNumber;
        PaddingDigits = settings.PaddingDigits;
        IncludeYear = settings.IncludeYear;
        YearFormat = settings.YearFormat;
        ResetYearly = settings.ResetYearly;
    }

    partial void OnPrefixChanged(string value)
    {
        ValidatePrefix();
        UpdatePreview();
    }

    partial void OnNextNumberChanged(int value)
    {
        ValidateNextNumber();
        UpdatePreview();
    }

    partial void OnPaddingDigitsChanged(int value)
    {
        UpdatePreview();
    }

    partial void OnIncludeYearChanged(bool value)
    {
        UpdatePreview();
    }

    partial void OnYearFormatChanged(string value)
    {
        UpdatePreview();
    }

    private void ValidatePrefix()
    {
        if (string.IsNullOrWhiteSpace(Prefix))
        {
            PrefixError = "Prefix is required";
        }
        else if (Prefix.Length > 20)
        {
            PrefixError = "Prefix cannot exceed 20 characters";
        }
        else
        {
            PrefixError = null;
        }

        // IsValid is computed from the two error strings and has no backing field, so its change
        // must be raised by hand after they are set.
        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateNextNumber()
    {
        if (NextNumber < 1)
        {
            NextNumberError = "Next number must be at least 1";
        }
        else if (NextNumber > 999999)
        {
            NextNumberError = "Next number cannot exceed 999999";
        }
        else
        {
            NextNumberError = null;
        }

        OnPropertyChanged(nameof(IsValid));
    }

    private void UpdatePreview()
    {
        OnPropertyChanged(nameof(NumberPreview));
    }

    [RelayCommand]
    private void Save()
    {
        // Both checks rerun here because the hooks only fire on change, so values never changed
        // since construction or loading would otherwise go unchecked.
        ValidatePrefix();
        ValidateNextNumber();

        // On failure the dialog stays open and the error properties show the reason.
        if (!IsValid) return;

        var settings = new InvoiceNumberSettings
        {
            Prefix = Prefix,
            NextNumber = NextNumber,
            PaddingDigits = PaddingDigits,
            IncludeYear = IncludeYear,
            YearFormat = YearFormat,
            ResetYearly = ResetYearly
        };

        OnSaved?.Invoke(settings);
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    [RelayCommand]
    private void ResetToDefaults()
    {
        // These go through the generated setters, so validation and the preview refresh for every
        // value that actually changes.
        Prefix = "INV-";
        NextNumber = 1;
        PaddingDigits = 5;
        IncludeYear = false;
        YearFormat = "yyyy";
        ResetYearly = false;
    }
}
