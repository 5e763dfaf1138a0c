/*
 * Wraps every request in the pipeline with debug entries on start and on success, and a warning on
 * failure, each keyed by the request type's name.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Common.Behaviors;

/// <summary>
/// Logs each request's start, end and failure.
/// </summary>
public class LoggingBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    where TRequest : notnull
{
    private readonly ILogger<LoggingBehavior<TRequest, TResponse>> _logger;

    public LoggingBehavior(ILogger<LoggingBehavior<TRequest, TResponse>> logger)
    {
        _logger = logger;
    }

    public async Task<TResponse> Handle(
        TRequest request,
        RequestHandlerDelegate<TResponse> next,
        CancellationToken cancellationToken)
    {
        // Only the type name is logged, never the request's contents.
        var requestName = typeof(TRequest).Name;
        _logger.LogDebug("Handling {RequestName}", requestName);

        try
        {
            var response = await next();
            _logger.LogDebug("Handled {RequestName}", requestName);
            return response;
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, is logged and then rethrown with throw; so
            // callers see the original exception and stack trace.
            _logger.LogWarning(ex, "{RequestName} failed", requestName);
            throw;
        }
    }
}
