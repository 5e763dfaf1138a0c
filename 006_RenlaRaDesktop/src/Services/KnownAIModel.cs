using System.Runtime.CompilerServices;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MediatR;
using RenlaRa.Infrastructure.AI.Options;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Known models available across AI providers.
/// </summary>
public readonly record struct KnownAIModel(string Id, string Label, bool IsDefault)
{
    /// <summary>
    /// Returns only Id, so anything that shows the value as text gets the Id and not Label.
    /// </summary>
    public override string ToString() => Id;
}
