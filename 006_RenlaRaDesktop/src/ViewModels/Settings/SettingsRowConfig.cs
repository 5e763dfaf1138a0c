namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// Display item for currency dropdown.
/// </summary>
public record CurrencyOption(string Code, string Name, string Symbol)
{
    /// <summary>
    /// Gets the display text shown in the dropdown (Code - Name (Symbol)).
    /// </summary>
    public string DisplayText => $"{Code} - {Name} ({Symbol})";
}

/// <summary>
/// Display item for date format dropdown.
/// </summary>
public record DateFormatOption(string Format, string Example)
{
    /// <summary>
    /// Gets the display text shown in the dropdown (Format (Example)).
    /// </summary>
    public string DisplayText => $"{Format} ({Example})";
}

/// <summary>
/// Display item for month dropdown.
/// </summary>
public record MonthOption(int Number, string Name);

/// <summary>
/// Display item for account dropdown.
/// </summary>
public record AccountOption(System.Guid Id, string Name);

/// <summary>
/// Display item for log level dropdown.
/// </summary>
public record LogLevelOption(RenlaRa.Desktop.Services.LogLevel Level, string Name, string Description)
{
    /// <summary>
    /// Gets the display text shown in the dropdown.
    /// </summary>
    public string DisplayText => $"{Name} - {Description}";
}

/// <summary>
/// Display item for update channel dropdown.
/// </summary>
public record UpdateChannelOption(string Value, string Display);

/// <summary>
/// Display item for date range preset dropdown.
/// </summary>
public record DateRangePresetOption(RenlaRa.Desktop.ViewModels.Common.DateRangePreset Preset, string DisplayName);
