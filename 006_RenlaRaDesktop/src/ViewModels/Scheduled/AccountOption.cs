/*
 * Pairs an account id with a label that adds the last four digits when present.
 */
namespace RenlaRa.Desktop.ViewModels.Scheduled;

public record AccountOption(Guid Id, string Name, string LastFour)
{
    public string Display => !string.IsNullOrEmpty(LastFour) ? $"{Name} ••{LastFour}" : Name;
}
