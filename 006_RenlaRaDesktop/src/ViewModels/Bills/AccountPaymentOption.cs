/*
 * A selectable account option whose None sentinel is recognized by an empty Guid and displayed
 * without an account type.
 */
namespace RenlaRa.Desktop.ViewModels.Bills;

public record AccountPaymentOption(Guid Id, string Name, string AccountType, string? AccountUrl)
{
    public static readonly AccountPaymentOption None = new(Guid.Empty, "-- None --", "", null);

    public bool IsNone => Id == Guid.Empty;
    public string DisplayName => IsNone ? Name : $"{Name} ({AccountType})";
}
