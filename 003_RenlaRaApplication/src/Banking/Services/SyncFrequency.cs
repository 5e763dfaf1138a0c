namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// How often automatic bank sync runs
/// </summary>
public enum SyncFrequency
{
    /// <summary>
    /// No explicit values, so reordering changes any stored integer form.
    /// </summary>
    EveryHour,
    Every4Hours,
    Every12Hours,
    Daily,
    ManualOnly
}
