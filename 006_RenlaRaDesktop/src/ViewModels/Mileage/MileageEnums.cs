namespace RenlaRa.Desktop.ViewModels.Mileage;

/// <summary>
/// Order of the mileage log (SortOptions: "Date", "Miles", "Deduction").
/// </summary>
public enum MileageSort
{
    Date,
    Miles,
    Deduction
}

/// <summary>
/// How a trip's distance is entered: a miles value, or start and end odometer readings.
/// </summary>
public enum MileageEntryMode
{
    Manual,
    Odometer
}
