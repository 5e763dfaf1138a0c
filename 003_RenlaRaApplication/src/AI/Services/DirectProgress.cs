namespace RenlaRa.Application.AI.Services;

/// <summary>
/// An <see cref="IProgress{T}"/> that runs its handler at once on the reporting thread, unlike
/// <see cref="Progress{T}"/>, which posts to the context captured when it was made. Reports are
/// therefore seen in order and before the reporting call returns.
/// </summary>
public sealed class DirectProgress<T> : IProgress<T>
{
    private readonly Action<T> _handler;

    public DirectProgress(Action<T> handler) => _handler = handler;

    public void Report(T value) => _handler(value);
}
