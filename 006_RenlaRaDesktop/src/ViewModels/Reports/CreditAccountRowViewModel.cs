/*
 * Holds one credit account's figures as observable properties for a report row, and derives the
 * percent of limit used, the remaining credit and a three-level utilization band from balance and
 * limit.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports
{
    public partial class CreditAccountRowViewModel : ViewModelBase
    {
        [ObservableProperty] private string _name = string.Empty;
        [ObservableProperty] private string _accountType = string.Empty;
        [ObservableProperty] private decimal _balance;
        [ObservableProperty] private decimal _creditLimit;
        [ObservableProperty] private decimal _apr;
        [ObservableProperty] private decimal _minPayment;
        [ObservableProperty] private decimal _annualFee;
        [ObservableProperty] private string? _rewardsProgram;
        [ObservableProperty] private decimal _rewardRate;
        [ObservableProperty] private string? _cardNetwork;
        [ObservableProperty] private int? _statementClosingDay;
        [ObservableProperty] private int? _paymentDueDay;

        /// <summary>
        /// Percent of limit used, rounded to one decimal place; for example 450 of 1500 gives 30.0,
        /// and a limit of zero or less gives 0 rather than dividing.
        /// </summary>
        public decimal Utilization =>
            CreditLimit > 0 ? Math.Round(Balance / CreditLimit * 100, 1) : 0;

        /// <summary>
        /// Goes negative when the balance exceeds the limit.
        /// </summary>
        public decimal AvailableCredit => CreditLimit - Balance;

        /// <summary>
        /// For example, 29.9 is Low, 30 up to 69.9 is Medium, and 70 or more is High.
        /// </summary>
        public string UtilizationLevel => Utilization switch
        {
            < 30 => "Low",
            < 70 => "Medium",
            _ => "High"
        };
    }
}
