/*
 * Avalonia user control code-behind whose constructor builds the control's visual content from its
 * paired AXAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MediatR;
using RenlaRa.Application.Features.Accounts.Queries.GetAccountsByEntity;
using RenlaRa.Application.Features.Entities.Queries.GetAllEntities;
using RenlaRa.Application.Features.ScheduledTransactions.Commands.SaveScheduledTransaction;
using RenlaRa.Application.Features.ScheduledTransactions.Queries.GetActiveScheduledTransactions;
using RenlaRa.Domain.Enums;
using RenlaRa.Infrastructure.Registration;
using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Views.Scheduled;

public partial class ScheduledTransactionDialog : UserControl
{
    public ScheduledTransactionDialog()
    {
        // This call must run before any control declared in the markup is used, because it creates
        // those controls and connects them to this instance.
        InitializeComponent();
    }
}
