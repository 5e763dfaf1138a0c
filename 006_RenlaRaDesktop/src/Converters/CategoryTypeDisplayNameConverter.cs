using System.Globalization;
using Avalonia.Data.Converters;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Shows a category type as words, e.g. CostOfGoodsSold as "Cost of Goods Sold".
/// </summary>
public class CategoryTypeDisplayNameConverter : IValueConverter
{
    public static readonly CategoryTypeDisplayNameConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            CategoryType.CostOfGoodsSold => "Cost of Goods Sold",
            CategoryType.OtherIncome => "Other Income",
            CategoryType.OtherExpense => "Other Expense",
            CategoryType type => type.ToString(),
            _ => value
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
