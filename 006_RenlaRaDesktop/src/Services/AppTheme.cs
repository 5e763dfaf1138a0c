using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Desktop.Data;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Application theme options
/// </summary>
public enum AppTheme
{
    /// <summary>
    /// Light theme - always light
    /// </summary>
    Light,

    /// <summary>
    /// Dark theme - always dark
    /// </summary>
    Dark,

    /// <summary>
    /// Attempts to switch between light and dark theme according to current time and sunset dates.
    /// </summary>
    Evening,

    /// <summary>
    /// Follow the system color theme.
    /// </summary>
    System,

    /// <summary>
    /// Black theme for OLED displays - every pixel is pure black
    /// </summary>
    Black,

    /// <summary>
    /// Sunset theme - elegant deep purple
    /// </summary>
    Sunset
}
