namespace RenlaRa.Application.Services.Categorization;

/// <summary>
/// The clock the tagging engine reads, so tests can fix the time.
/// </summary>
public interface ITimeSource
{
    DateTime UtcNow { get; }
}

/// <summary>
/// The system clock.
/// </summary>
public sealed class SystemTimeSource : ITimeSource
{
    public static SystemTimeSource Instance { get; } = new();

    private SystemTimeSource()
    {
    }

    public DateTime UtcNow => DateTime.UtcNow;
}
