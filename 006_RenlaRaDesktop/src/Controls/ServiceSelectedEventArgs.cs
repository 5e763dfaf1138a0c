/*
 * Bundles a chosen service's id, name, default rate, rate type and display-ready rate text into
 * read-only event data, with every value fixed once by the constructor.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using MediatR;
using RenlaRa.Domain.Services;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Event args for when a service is selected from the search results.
/// </summary>
public class ServiceSelectedEventArgs : EventArgs
{
    public Guid ServiceId { get; }
    public string ServiceName { get; }
    public decimal DefaultRate { get; }
    public RateType RateType { get; }
    /// <summary>
    /// Supplied by the caller rather than derived from DefaultRate and RateType here, so its text
    /// is whatever the raiser formatted.
    /// </summary>
    public string FormattedRate { get; }

    public ServiceSelectedEventArgs(Guid serviceId, string serviceName, decimal defaultRate, RateType rateType, string formattedRate)
    {
        ServiceId = serviceId;
        ServiceName = serviceName;
        DefaultRate = defaultRate;
        RateType = rateType;
        FormattedRate = formattedRate;
    }
}
