/*
 * Builds a named group by turning each service DTO into an item view model through a
 * caller-supplied factory and holding the results in an observable list.
 */
using System.Collections.ObjectModel;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Desktop.ViewModels.Services;

/// <summary>
/// Groups service items under a shared group name.
/// </summary>
public class ServiceGroupViewModel
{
    public string Name { get; }
    public ObservableCollection<ServiceItemViewModel> Services { get; } = new();
    public int Count => Services.Count;

    public ServiceGroupViewModel(
        string name,
        IEnumerable<ServiceListItemDto> services,
        Func<ServiceListItemDto, ServiceItemViewModel> createViewModel)
    {
        Name = name;
        // Items keep the input order, one per DTO, so an empty sequence gives an empty group whose
        // Count is 0.
        foreach (var s in services)
            Services.Add(createViewModel(s));
    }
}
