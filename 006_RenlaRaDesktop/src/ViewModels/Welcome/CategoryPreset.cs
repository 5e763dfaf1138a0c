namespace RenlaRa.Desktop.ViewModels.Welcome;

/// <summary>
/// The default category sets the new file wizard offers. Flags: each category lists every preset
/// that includes it, and choosing a preset ticks the categories whose flags hold it.
/// </summary>
[Flags]
public enum CategoryPreset
{
    None = 0,
    Minimum = 1,
    PersonalSmallBusiness = 2,
    Comprehensive = 4
}
