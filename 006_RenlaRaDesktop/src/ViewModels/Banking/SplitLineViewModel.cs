using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking
{
    /// <summary>
    /// ViewModel for a single split line in a transaction.
    /// Represents one category split with amount and optional memo.
    /// </summary>
    public partial class SplitLineViewModel : ObservableObject
    {
        /// <summary>
        /// The toolkit generates a public CategoryId property with change notification from this
        /// field; bind to the property, not the field.
        /// </summary>
        [ObservableProperty]
        private Guid? _categoryId;

        [ObservableProperty]
        private string? _categoryName;

        [ObservableProperty]
        private decimal _amount;

        [ObservableProperty]
        private string? _memo;
    }
}
