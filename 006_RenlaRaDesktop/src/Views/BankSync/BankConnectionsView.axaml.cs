/*
 * Code-behind for the bank connections page: its only logic is to build the control from its
 * paired XAML, leaving layout and behaviour to the markup.
 */
namespace RenlaRa.Desktop.Views.BankSync
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Markup.Xaml;
    using Avalonia.Media;
    using Avalonia.Threading;
    using MediatR;
    using Microsoft.Extensions.DependencyInjection;
    using RenlaRa.Desktop.ViewModels;
    using RenlaRa.Desktop.ViewModels.BankSync;
    using RenlaRa.Desktop.Views;
    using RenlaRa.Desktop.Views.Invoices;
    using RenlaRa.Desktop.Views.Dialogs;

    /// <summary>
    /// Bank connections page with Connection Hub cards, sync progress, and duplicate review.
    /// </summary>
    public partial class BankConnectionsView : UserControl
    {
        public BankConnectionsView()
        {
            // Loads the matching XAML and builds its control tree; without this call the view
            // would stay empty.
            InitializeComponent();
        }
    }
}
