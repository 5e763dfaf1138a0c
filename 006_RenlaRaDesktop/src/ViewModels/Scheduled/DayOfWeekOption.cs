/*
 * Pairs a DayOfWeek value with a name to show for it.
 */
namespace RenlaRa.Desktop.ViewModels.Scheduled;

public record DayOfWeekOption(DayOfWeek Value, string Name);
