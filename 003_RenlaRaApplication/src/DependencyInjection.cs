using System.Reflection;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Behaviors;

namespace RenlaRa.Application;

/// <summary>
/// Extension methods for registering application-layer services.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Registers MediatR handlers from this assembly together with the
    /// logging and validation pipeline behaviors.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        var assembly = Assembly.GetExecutingAssembly();

        services.AddMediatR(cfg =>
        {
            // Picks up every request handler in this assembly; handlers defined elsewhere must be
            // registered separately.
            cfg.RegisterServicesFromAssembly(assembly);
            // Behaviors wrap handlers in registration order, so logging runs outside validation
            // and also records requests that fail validation.
            cfg.AddBehavior(typeof(IPipelineBehavior<,>), typeof(LoggingBehavior<,>), ServiceLifetime.Transient);
            cfg.AddBehavior(typeof(IPipelineBehavior<,>), typeof(ValidationBehavior<,>), ServiceLifetime.Transient);
        });

        // The validation behavior runs the validators it finds in the container, so every
        // validator of this assembly is registered here, and so are the AutoMapper profiles the
        // query handlers map with.
        services.AddValidatorsFromAssembly(assembly, ServiceLifetime.Transient);
        services.AddAutoMapper(assembly);

        return services;
    }
}
