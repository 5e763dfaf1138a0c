/*
 * Loads every payee through the mediator and turns each one into a lookup item for the dialog,
 * replacing AllPayees with a new collection on each call.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Queries.Banking;
using RenlaRa.Desktop.Common;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class PayeeLookupDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    public PayeeLookupDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public async Task InitializeAsync()
    {
        var payees = await _mediator.Send(new GetAllPayeesQuery());
        // Fallbacks are Name, then Title, then "Unknown"; Website, then Email, then empty; and the
        // parent payee name, or empty, as the type text.
        var items = payees.Select(p => new PayeeLookupItemWrapper
        {
            Pk = p.Pk,
            Name = p.Name ?? p.Title ?? "Unknown",
            Path = p.Website ?? p.Email ?? string.Empty,
            TypeDescription = p.ParentPayeeName ?? string.Empty
        }).ToList();
        AllPayees = new ObservableCollection<PayeeLookupItemWrapper>(items);
    }
}
