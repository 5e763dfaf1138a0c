/*
 * Pairs an integer value with a name to show for it.
 */
namespace RenlaRa.Desktop.ViewModels.Scheduled;

public record WeekOrdinalOption(int Value, string Name);
