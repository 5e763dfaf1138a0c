/*
 * Lets callers that hold no DI scope send MediatR requests. Each Send opens a new scope, resolves
 * IMediator from it and disposes the scope once the request completes.
 */
namespace RenlaRa.Desktop.Services;

/// <summary>
/// Creates a service scope per Send so scoped handler dependencies are resolved per request.
/// </summary>
public class ScopedMediator : IScopedMediator
{
    private readonly Microsoft.Extensions.DependencyInjection.IServiceScopeFactory _scopeFactory;

    public ScopedMediator(Microsoft.Extensions.DependencyInjection.IServiceScopeFactory scopeFactory)
        => _scopeFactory = scopeFactory;

    public async System.Threading.Tasks.Task<TResponse> Send<TResponse>(MediatR.IRequest<TResponse> request,
        System.Threading.CancellationToken cancellationToken = default)
    {
        // Awaiting before returning keeps the scope alive until the handler finishes; returning
        // the task directly would dispose the scope while the handler may still be using its
        // scoped services.
        using var scope = _scopeFactory.CreateScope();
        var mediator = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<MediatR.IMediator>(scope.ServiceProvider);
        return await mediator.Send(request, cancellationToken);
    }

    public async System.Threading.Tasks.Task Send(MediatR.IRequest request, System.Threading.CancellationToken cancellationToken = default)
    {
        using var scope = _scopeFactory.CreateScope();
        var mediator = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<MediatR.IMediator>(scope.ServiceProvider);
        await mediator.Send(request, cancellationToken);
    }
}
