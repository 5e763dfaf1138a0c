using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Accounts.Commands;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Categories.Queries;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Transactions;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Commands;
using RenlaRa.Desktop.Controls;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DomSpecs = RenlaRa.Domain.Banking.Specifications;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for guided categorization of pending transactions.
/// Processes transactions one at a time, waiting for user input.
/// </summary>
public partial class CategorizationAssistantViewModel : ViewModelBase
{
    /// <summary>
    /// The specification is stateless, so one static instance is shared across view models.
    /// </summary>
    private static readonly DomSpecs.AmazonTransactionSpecification _amazonSpec = new();
    /// <summary>
    /// These are the fixed choices for filtering categories by usage, shared by every instance.
    /// </summary>
    public static IReadOnlyList<string> CategoryUsageFilterOptions { get; } = new[] { "All", "Personal", "Business" };

    // ApplySelectionAsync: not built - it belongs to another version of this view model (ProcessNextPayeeAsync, AssignCategoryCommand, PayeeMatchingDecision and CategorizationActivityEntry are not in the source) and nothing calls it; a choice is applied through the built assistant's decision flow (CategorizationAssistantViewModel.Decisions.cs)

    // SkipAsync, ConfirmTransferAsync, RejectTransferAsync, UndoLastTransferAction, ConfirmAllTransfersAsync, RejectAllTransfersAsync, SkipTransferReviewAsync: built from CategorizationAssistantViewModel.AccountsAndTransfers.cs
}
