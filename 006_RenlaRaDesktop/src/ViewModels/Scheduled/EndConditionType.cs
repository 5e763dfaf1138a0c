namespace RenlaRa.Desktop.ViewModels.Scheduled;

/// <summary>
/// How a schedule ends: never, on a date, or after a number of occurrences.
/// </summary>
public enum EndConditionType
{
    Never,
    OnDate,
    AfterOccurrences
}
