/*
 * Holds fee anomalies in an observable collection for bindings; nothing in this class fills it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public class MarketplaceHealthCheckViewModel : ObservableObject
{
    public ObservableCollection<FeeAnomalyDto> FeeAnomalies { get; } = [];
}
