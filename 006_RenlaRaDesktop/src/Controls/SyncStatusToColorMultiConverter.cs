/*
 * Turns four flags from a multi-binding (online, syncing, error, conflict, in that order) into a
 * status brush, testing conflict, error, syncing, then online, so the first true flag in that
 * order decides the color.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RenlaRa.Desktop.Controls;

public class SyncStatusToColorMultiConverter : IMultiValueConverter
{
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
    {
        // A binding with more or fewer than four values returns gray before any indexing.
        if (values.Count != 4)
        {
            return Brushes.Gray;
        }

        // Safety check values explicitly in-case of BindingErrors returning UnsetValueType
        bool isOnline = values[0] is bool b1 && b1;
        // Any entry that is not a bool counts as false.
        bool isSyncing = values[1] is bool b2 && b2;
        bool hasError = values[2] is bool b3 && b3;
        bool hasConflict = values[3] is bool b4 && b4;

        if (hasConflict)
        {
            return new SolidColorBrush(Color.Parse("#EF4444")); // Red - Conflict
        }
        if (hasError)
        {
            return new SolidColorBrush(Color.Parse("#F59E0B")); // Amber - Error
        }
        if (isSyncing)
        {
            return new SolidColorBrush(Color.Parse("#3B82F6")); // Blue - Syncing
        }
        if (isOnline)
        {
            return new SolidColorBrush(Color.Parse("#10B981")); // Green - Online
        }

        // Reached when every flag is false, for example offline and idle.
        return Brushes.Gray; // Fallback
    }
}
