/*
 * Reports the result of a file operation and the event raised when a file is opened. The result's
 * factories yield success, a failure with a message, a stop that needs user confirmation, or a
 * wrong-password failure. The opened-file event carries the file path and its database settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Result of file operation
/// </summary>
public class FileOperationResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
    public bool ConfirmRequired { get; init; }
    public bool IsAuthenticationError { get; init; }
    
    public static FileOperationResult Succeeded() => new() { Success = true };
    public static FileOperationResult Failed(string errorMessage) => new() { Success = false, ErrorMessage = errorMessage };
    /// <summary>
    /// Success is false but no error message is set, so callers should check ConfirmRequired before
    /// treating this as an error.
    /// </summary>
    public static FileOperationResult NeedsConfirmation() => new() { Success = false, ConfirmRequired = true };
    /// <summary>
    /// Sets both the authentication flag and a fixed message, so callers can pick out a wrong
    /// password without parsing ErrorMessage.
    /// </summary>
    public static FileOperationResult AuthenticationFailed() => new() { Success = false, IsAuthenticationError = true, ErrorMessage = "Incorrect password" };
}

/// <summary>
/// Event args for file opened event
/// </summary>
public class FileOpenedEventArgs : EventArgs
{
    public string FilePath { get; }
    public RenlaRa.Application.Common.Models.DatabaseSettings Settings { get; }

    public FileOpenedEventArgs(string filePath, RenlaRa.Application.Common.Models.DatabaseSettings settings)
    {
        FilePath = filePath;
        Settings = settings;
    }
}
