/*
 * Keeps one password in memory until it is replaced or cleared, and nothing here persists it;
 * HasPassword stays true after any non-null value is set, until ClearPassword is called.
 */
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Password provider for encrypted database files (SQLite)
/// </summary>
public class DatabasePasswordProvider : IDatabasePasswordProvider
{
    private string? _currentPassword;

    public string? CurrentPassword => _currentPassword;

    public bool HasPassword => _currentPassword != null;

    public void SetPassword(string password)
    {
        _currentPassword = password;
    }

    public void ClearPassword()
    {
        _currentPassword = null;
    }
}
