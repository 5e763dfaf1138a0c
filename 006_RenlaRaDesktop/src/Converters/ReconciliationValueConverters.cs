using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// True when a reconciliation record's status is Completed. The status is compared by name, so
/// any status enum with that member works.
/// </summary>
public class ReconciliationStatusToCompleteConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() == "Completed";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True when a reconciliation record's status is InProgress.
/// </summary>
public class ReconciliationStatusToInProgressConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() == "InProgress";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True when a suggestion's type is the one named by the converter parameter, so each type icon
/// shows only for its own suggestions.
/// </summary>
public class SuggestionTypeToIconVisibleConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value != null && parameter != null
        && string.Equals(value.ToString(), parameter.ToString(), StringComparison.OrdinalIgnoreCase);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True for suggestions that are only information (the Tip type).
/// </summary>
public class SuggestionTypeToInfoVisibleConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() == "Tip";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True for suggestions that point at a problem to fix: a duplicate, a missing transaction or an
/// amount or date mismatch.
/// </summary>
public class SuggestionTypeToWarningVisibleConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() is "PossibleDuplicate" or "MissingTransaction" or "AmountMismatch" or "DateMismatch";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Shows the confidence badge only when the suggestion carries a confidence above zero.
/// </summary>
public class ConfidenceToVisibleConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            int i => i > 0,
            double d => d > 0,
            decimal m => m > 0,
            float f => f > 0,
            _ => false
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
