/*
 * Supplies the fixed option lists that the category tree's filter combo boxes display, each with
 * "All" as its first entry.
 */
using System.Collections.Generic;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Commands.Import;
using RenlaRa.Application.DTOs;
using RenlaRa.Application.Queries.Licensing;
using RenlaRa.Application.Queries.TaxEngine;
using RenlaRa.Domain.Entities;
using RenlaRa.Domain.Interfaces;
using RenlaRa.Desktop.ViewModels.Dialogs;
using RenlaRa.Desktop.ViewModels.TaxEngine;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class CategoryManagerViewModel : ViewModelBase
{
    /// <summary>
    /// The combo box writes the chosen string back to FilterUsageType through its two-way
    /// SelectedItem binding.
    /// </summary>
    public static IReadOnlyList<string> UsageTypeFilterOptions { get; } =
        ["All", "Expense", "Income", "Transfer"];

    public static IReadOnlyList<string> YesNoFilterOptions { get; } =
        ["All", "Yes", "No"];
}
