using System.Runtime.CompilerServices;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// The desktop's IMediator: every request, stream and notification runs in its own service scope,
/// so handlers get a fresh scoped DbContext per call and no two calls share one context at the
/// same time. The scope is disposed when the call (or the stream's enumeration) ends.
/// </summary>
public class DesktopScopedMediator : IMediator
{
    private readonly IServiceScopeFactory _scopeFactory;

    public DesktopScopedMediator(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    /// <summary>
    /// Resolves MediatR's own Mediator from the scope, never IMediator, which is this singleton.
    /// </summary>
    private static Mediator CreateMediator(IServiceScope scope) =>
        scope.ServiceProvider.GetRequiredService<Mediator>();

    public async Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        using var scope = _scopeFactory.CreateScope();
        return await CreateMediator(scope).Send(request, cancellationToken);
    }

    public async Task Send<TRequest>(TRequest request, CancellationToken cancellationToken = default)
        where TRequest : IRequest
    {
        using var scope = _scopeFactory.CreateScope();
        await CreateMediator(scope).Send(request, cancellationToken);
    }

    public async Task<object?> Send(object request, CancellationToken cancellationToken = default)
    {
        using var scope = _scopeFactory.CreateScope();
        return await CreateMediator(scope).Send(request, cancellationToken);
    }

    public async IAsyncEnumerable<TResponse> CreateStream<TResponse>(IStreamRequest<TResponse> request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var scope = _scopeFactory.CreateScope();
        await foreach (var item in CreateMediator(scope).CreateStream(request, cancellationToken))
        {
            yield return item;
        }
    }

    public async IAsyncEnumerable<object?> CreateStream(object request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var scope = _scopeFactory.CreateScope();
        await foreach (var item in CreateMediator(scope).CreateStream(request, cancellationToken))
        {
            yield return item;
        }
    }

    public async Task Publish(object notification, CancellationToken cancellationToken = default)
    {
        using var scope = _scopeFactory.CreateScope();
        await CreateMediator(scope).Publish(notification, cancellationToken);
    }

    public async Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
        where TNotification : INotification
    {
        using var scope = _scopeFactory.CreateScope();
        await CreateMediator(scope).Publish(notification, cancellationToken);
    }
}
