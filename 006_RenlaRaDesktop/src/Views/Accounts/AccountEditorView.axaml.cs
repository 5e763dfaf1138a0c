using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Messaging;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Interfaces;
using RenlaRa.Desktop.Behaviors;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.UiMessages;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Infrastructure.Data;

namespace RenlaRa.Desktop.Views.Accounts;

[NavigationMenuItem("Maintenance", "Payees,Dates & Currency,Manage Currencies", DisplayOrder = 2)]
public partial class AccountEditorView : UserControl
{
    /// <summary>
    /// Hosts the single-account editor; its bindings are compiled against AccountEditorViewModel,
    /// so the DataContext must be that type, and the Type, Banking, Credit Card, Loan, Mortgage,
    /// HELOC, Investment, Real Estate, Property Value and Vehicle sections show or hide from that
    /// view model's flags.
    /// </summary>
    public AccountEditorView()
    {
        // Loads the markup; named controls and compiled bindings only exist after this call.
        InitializeComponent();
    }

    // The view is reused for each account opened, so each one starts at the top.
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        EditorScrollViewer.ScrollToHome();
    }
}
