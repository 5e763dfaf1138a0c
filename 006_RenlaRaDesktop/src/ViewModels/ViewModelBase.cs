using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels
{
    /// <summary>
    /// Base class for all ViewModels with common helper methods.
    /// </summary>
    public abstract partial class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Indicates whether the view model is currently loading data.
        /// </summary>
        [ObservableProperty]
        private bool _isLoading;

        /// <summary>
        /// Gets or sets the error message to display to the user.
        /// </summary>
        [ObservableProperty]
        private string? _errorMessage;

        /// <summary>
        /// Called when ErrorMessage property changes.
        /// </summary>
        partial void OnErrorMessageChanged(string? value)
        {
            // HasError is computed from ErrorMessage and has no backing field, so bindings only
            // refresh when this notification is raised by hand alongside each ErrorMessage change.
            OnPropertyChanged(nameof(HasError));
        }

        /// <summary>
        /// Gets whether the view model has an error message.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Gets whether the view model has unsaved changes that should be protected.
        /// Override in derived classes to implement change tracking.
        /// </summary>
        public virtual bool HasUnsavedChanges => false;

        /// <summary>
        /// Gets whether this ViewModel should be preserved when navigating away.
        /// Override to return false for transient views like dialogs.
        /// </summary>
        public virtual bool ShouldPreserveOnNavigation => false;

        /// <summary>
        /// Logger instance for this ViewModel. Injected from DI container.
        /// </summary>
        protected ILogger? Logger { get; set; }

        /// <summary>
        /// Notification service for displaying toast messages.
        /// Optional - can be null if not injected.
        /// </summary>
        protected INotificationService? NotificationService { get; set; }

        /// <summary>
        /// Clears the current error message.
        /// </summary>
        protected void ClearError()
        {
            // Setting null makes HasError false through the change hook above.
            ErrorMessage = null;
        }

        /// <summary>
        /// Sets an error message to be displayed.
        /// </summary>
        /// <param name="message">The error message to display.</param>
        protected void SetError(string message)
        {
            // An empty string also leaves HasError false, since HasError tests for null or empty.
            ErrorMessage = message;
        }

        /// <summary>
        /// Handles an exception by logging it and displaying a user-friendly message.
        /// If NotificationService is available, also shows a toast notification.
        /// </summary>
        /// <param name="ex">The exception that occurred.</param>
        /// <param name="userMessage">A user-friendly error message.</param>
        /// <param name="showNotification">Whether to also show a toast notification. Defaults to true.</param>
        protected void HandleError(Exception ex, string userMessage, bool showNotification = true)
        {
            // The user message is passed as a structured argument, not as the template, so braces
            // in it are not read as placeholders.
            Logger?.LogError(ex, "{UserMessage}", userMessage);
            // The inline error is always set, even when no logger or notification service is
            // present, so the screen can still show the failure.
            SetError(userMessage);

            if (showNotification)
            {
                // The toast is skipped silently when no notification service was injected; the
                // inline error above remains the only visible sign.
                NotificationService?.ShowError(userMessage, "Error");
            }
        }

        /// <summary>
        /// Handles an exception by logging it and displaying a formatted error message.
        /// If NotificationService is available, also shows a toast notification.
        /// </summary>
        /// <param name="ex">The exception that occurred.</param>
        /// <param name="operation">Description of the operation that failed.</param>
        /// <param name="showNotification">Whether to also show a toast notification. Defaults to true.</param>
        protected void HandleOperationError(Exception ex, string operation, bool showNotification = true)
        {
            // Builds the message from the operation and the exception text, e.g. operation "save
            // invoice" with "Disk full" gives "Failed to save invoice: Disk full".
            var userMessage = $"Failed to {operation}: {ex.Message}";
            HandleError(ex, userMessage, showNotification);
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        protected void LogInfo(string message, params object?[] args)
        {
            // The message is a structured logging template; args fill its placeholders in order.
            // Nothing is logged when no logger was injected.
            Logger?.LogInformation(message, args);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        protected void LogWarning(string message, params object?[] args)
        {
            Logger?.LogWarning(message, args);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        protected void LogDebug(string message, params object?[] args)
        {
            Logger?.LogDebug(message, args);
        }

        /// <summary>
        /// Shows a success toast notification if NotificationService is available.
        /// </summary>
        /// <param name="message">The success message to display.</param>
        /// <param name="title">Optional title for the notification.</param>
        protected void ShowSuccess(string message, string? title = null)
        {
            // A null title lets the notification service choose its own heading.
            NotificationService?.ShowSuccess(message, title);
        }

        /// <summary>
        /// Shows an informational toast notification if NotificationService is available.
        /// </summary>
        /// <param name="message">The informational message to display.</param>
        /// <param name="title">Optional title for the notification.</param>
        protected void ShowInfo(string message, string? title = null)
        {
            NotificationService?.ShowInfo(message, title);
        }

        /// <summary>
        /// Shows a warning toast notification if NotificationService is available.
        /// </summary>
        /// <param name="message">The warning message to display.</param>
        /// <param name="title">Optional title for the notification.</param>
        protected void ShowWarning(string message, string? title = null)
        {
            NotificationService?.ShowWarning(message, title);
        }

        /// <summary>
        /// Shows a confirmation dialog with the specified title and message.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="message">The confirmation message to display.</param>
        /// <param name="confirmText">The text for the confirm button. Defaults to "OK".</param>
        /// <returns>True if the user confirmed, false otherwise.</returns>
        protected static async Task<bool> ShowConfirmationAsync(string title, string message, string confirmText = "OK")
        {
            // Confirmation needs a classic desktop lifetime with a main window to own the dialog.
            // Under any other lifetime, or before the main window exists, no dialog is shown and
            // the method returns false, so callers treat it as declined.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
                && desktop.MainWindow is { } mainWindow)
            {
                return await ConfirmationDialog.ShowAsync(mainWindow, title, message, confirmText);
            }
            // Returning false here means a destructive action is skipped rather than run without
            // the user's consent.
            return false;
        }
    }
}
