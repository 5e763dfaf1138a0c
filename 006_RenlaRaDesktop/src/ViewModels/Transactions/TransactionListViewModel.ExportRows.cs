/*
 * Converts transaction rows shown in the list into two export shapes: a generic row whose values
 * sit in a dictionary keyed by column name, and a typed desktop row with fixed properties. Both
 * read the same row view model fields. Both set the running balance to null when the balance
 * column is hidden, so exported balances follow the view's current setting.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Export;
using RenlaRa.Application.Invoices.Commands;
using RenlaRa.Application.Tags.DTOs;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Application.Transactions.Queries.GetUncategorizedTransactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.ViewModels.Invoices;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.ViewModels;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel for the Transaction List View - displays a list of transactions with filtering options.
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// Matches AMAZON or AMZN anywhere in the text, in any letter case, so a payee such as "amzn
    /// mktp" also matches.
    /// </summary>
    private static readonly Regex AmazonPayeePattern = new Regex("(AMAZON|AMZN)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly TimeSpan StalenessThreshold = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Tags become one comma-separated string, for example Food and Gifts give "Food, Gifts", or
    /// null when the row has none. Type comes from the sign of Amount: zero counts as Income, and
    /// -12.50 gives Expense.
    /// </summary>
    private RenlaRa.Application.Export.Models.ExportRow ToExportRow(TransactionRowViewModel t)
    {
        return new RenlaRa.Application.Export.Models.ExportRow
        {
            Values = new Dictionary<string, object?>
            {
                ["Date"] = t.Date,
                ["CheckNumber"] = t.CheckNumber,
                ["Account"] = t.AccountName,
                ["Payee"] = t.Payee,
                ["Category"] = t.CategoryDisplay,
                ["Memo"] = t.Memo,
                ["Amount"] = t.Amount,
                ["Tags"] = t.TagNames.Count > 0 ? string.Join(", ", t.TagNames) : null,
                ["Balance"] = ShowBalanceColumn ? t.RunningBalance : null,
                ["Type"] = t.Amount >= 0 ? "Income" : "Expense",
                ["Status"] = t.Status.ToString()
            }
        };
    }

    /// <summary>
    /// Carries only the core columns, so tags, type and status are not part of this shape.
    /// </summary>
    private RenlaRa.Desktop.Services.Export.TransactionExportRow ToDesktopExportRow(TransactionRowViewModel t)
    {
        return new RenlaRa.Desktop.Services.Export.TransactionExportRow
        {
            Date = t.Date,
            CheckNumber = t.CheckNumber,
            AccountName = t.AccountName,
            Payee = t.Payee,
            Category = t.CategoryDisplay,
            Memo = t.Memo,
            Amount = t.Amount,
            RunningBalance = ShowBalanceColumn ? t.RunningBalance : null
        };
    }
}
