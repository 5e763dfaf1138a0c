/*
 * Pairs a schedule frequency value with a name to show for it.
 */
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Desktop.ViewModels.Scheduled;

public record FrequencyOption(ScheduleFrequency Frequency, string Name);
