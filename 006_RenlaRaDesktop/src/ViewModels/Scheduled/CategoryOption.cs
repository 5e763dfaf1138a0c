/*
 * A category choice whose id is nullable, so an entry can lack one.
 */
namespace RenlaRa.Desktop.ViewModels.Scheduled;

public record CategoryOption(Guid? Id, string Name);
