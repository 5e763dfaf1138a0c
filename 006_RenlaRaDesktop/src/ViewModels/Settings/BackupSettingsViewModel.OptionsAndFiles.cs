using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// Represents a backup frequency option for the combo box
/// </summary>
public record BackupFrequencyOption(BackupFrequency Frequency, string DisplayText);

/// <summary>
/// Represents a retention option for the combo box
/// </summary>
public record RetentionOption(int Count, string DisplayText);

/// <summary>
/// ViewModel for a backup file item in the list
/// </summary>
public partial class BackupFileViewModel : ObservableObject
{
    [ObservableProperty]
    private string _fileName = string.Empty;

    [ObservableProperty]
    private string _filePath = string.Empty;

    [ObservableProperty]
    private DateTime _createdDate;

    /// <summary>
    /// Holds already formatted text, so sorting by this property sorts as strings rather than by
    /// byte count.
    /// </summary>
    [ObservableProperty]
    private string _fileSize = string.Empty;

    /// <summary>
    /// Null when the backup has no description.
    /// </summary>
    [ObservableProperty]
    private string? _description;

    /// <summary>
    /// Read-only value derived from CreatedDate, with no change notification of its own, so the UI
    /// is not told when CreatedDate changes. The format follows the current culture, e.g. "Mar 4,
    /// 2025 3:07 PM".
    /// </summary>
    public string FormattedDate => CreatedDate.ToString("MMM d, yyyy h:mm tt");
}
