namespace RenlaRa.Desktop.Services;

/// <summary>
/// Provides an <see cref="MediatR.IMediator"/> bound to the currently-active database's scoped DI container.
/// </summary>
public interface IScopedMediator
{
    /// <summary>
    /// Sends a request to the active database's scoped MediatR pipeline.
    /// </summary>
    Task<TResponse> Send<TResponse>(MediatR.IRequest<TResponse> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a void request to the active database's scoped MediatR pipeline.
    /// </summary>
    Task Send(MediatR.IRequest request, CancellationToken cancellationToken = default);
}
