/*
 * Shows transient notifications in an Avalonia control by listening to the app's notification
 * service while the control is attached to the visual tree. Each new message is added to the bound
 * Notifications collection on the UI thread, gets a DispatcherTimer if it auto-dismisses, and the
 * list is trimmed to five by dropping the oldest. Dismissals from the service, the dismiss
 * command, timers and trimming all go through DismissNotification, which removes the item and its
 * timer from the shared _timers map. Detaching unsubscribes and stops every timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Controls;

public partial class ToastHost : UserControl
{
    public static readonly StyledProperty<ObservableCollection<NotificationMessage>> NotificationsProperty =
        AvaloniaProperty.Register<ToastHost, ObservableCollection<NotificationMessage>>(
            nameof(Notifications), new ObservableCollection<NotificationMessage>());

    public ObservableCollection<NotificationMessage> Notifications
    {
        get => GetValue(NotificationsProperty);
        set => SetValue(NotificationsProperty, value);
    }

    public System.Windows.Input.ICommand DismissCommand { get; }
    public System.Windows.Input.ICommand ActionCommand { get; }
    private INotificationService? _notificationService;
    /// <summary>
    /// Keyed by notification Id; only auto-dismissing messages get an entry, removed again when
    /// that message is dismissed.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<Guid, DispatcherTimer> _timers = new();

    public ToastHost()
    {
        InitializeComponent();
        DismissCommand = new RelayCommand<Guid>(DismissNotification);
        ActionCommand = new RelayCommand<string>(OpenActionUrl);
        // Assigning a fresh collection here keeps instances from sharing the single default
        // collection given at registration.
        Notifications = new ObservableCollection<NotificationMessage>();
    }

    /// <summary>
    /// UseShellExecute lets the OS choose the handler for the URL; blank input is ignored and any
    /// launch failure is swallowed.
    /// </summary>
    private static void OpenActionUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return;
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
        catch
        {
            // Bảng toast không nên văng app khi trình duyệt hệ thống không sẵn.
        }
    }

    protected override void OnAttachedToVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        var app = global::Avalonia.Application.Current as App;
        if (app != null)
        {
            // If Services is null or lacks the service, nothing is subscribed and the host only
            // shows items added to Notifications directly.
            _notificationService = app.Services?.GetService(typeof(INotificationService)) as INotificationService;

            if (_notificationService != null)
            {
                _notificationService.NotificationAdded += OnNotificationAdded;
                _notificationService.NotificationDismissed += OnNotificationDismissed;
            }
        }
    }

    protected override void OnDetachedFromVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        if (_notificationService != null)
        {
            _notificationService.NotificationAdded -= OnNotificationAdded;
            _notificationService.NotificationDismissed -= OnNotificationDismissed;
        }
        
        // Stopping the timers keeps their ticks from dismissing items after the control has left
        // the tree.
        foreach (var timer in _timers.Values)
            timer.Stop();
        _timers.Clear();
    }

    private void OnNotificationAdded(object? sender, NotificationMessage notification)
    {
        // Post runs the change on the UI thread, where the bound collection and the
        // DispatcherTimer belong, whatever thread raised the event.
        Dispatcher.UIThread.Post(() =>
        {
            Notifications.Add(notification);

            if (notification.IsAutoDismiss)
            {
                var timer = new DispatcherTimer { Interval = notification.Duration };
                // The tick stops its own timer first, so each message is dismissed by its timer at
                // most once.
                timer.Tick += (_, _) =>
                {
                    timer.Stop();
                    DismissNotification(notification.Id);
                };
                _timers[notification.Id] = timer;
                timer.Start();
            }
            
            // Giới hạn tối đa 5 thông báo hiển thị cùng lúc
            while (Notifications.Count > 5)
            {
                // Example: a sixth message makes Count 6, so Notifications[0] is dismissed with
                // its timer, leaving five.
                var oldest = Notifications[0];
                DismissNotification(oldest.Id);
            }
        });
    }

    private void OnNotificationDismissed(object? sender, Guid notificationId)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // An empty Guid means dismiss all: every timer is stopped and both the map and the
            // list are cleared.
            if (notificationId == Guid.Empty)
            {
                foreach (var timer in _timers.Values)
                    timer.Stop();
                _timers.Clear();
                Notifications.Clear();
                return;
            }

            DismissNotification(notificationId);
        });
    }

    private void DismissNotification(Guid notificationId)
    {
        // The two removals are independent, so an unknown Id does nothing and a timer is still
        // stopped even if its item is already gone.
        var notif = Notifications.FirstOrDefault(n => n.Id == notificationId);
        if (notif != null)
            Notifications.Remove(notif);

        if (_timers.TryGetValue(notificationId, out var timer))
        {
            timer.Stop();
            _timers.Remove(notificationId);
        }
    }

    public static readonly IMultiValueConverter SeverityToSymbolConverter =
        new FuncMultiValueConverter<object, Symbol>(values =>
        {
            var severityRaw = values?.FirstOrDefault();
            // A missing or non-severity value falls back to the enum default; anything other than
            // Success, Warning or Error gets the Info symbol.
            var severity = severityRaw is NotificationSeverity s ? s : default(NotificationSeverity);
            return severity switch
            {
                NotificationSeverity.Success => Symbol.CheckmarkCircle,
                NotificationSeverity.Warning => Symbol.Warning,
                NotificationSeverity.Error   => Symbol.ErrorCircle,
                _                            => Symbol.Info,
            };
        });

    /// <summary>
    /// Both brush converters get the same four resource keys, in the same success, warning, error,
    /// info order as the symbol switch.
    /// </summary>
    public static readonly IMultiValueConverter SeverityToForegroundConverter =
        new SeverityBrushConverter(
            "SemanticSuccessBrush", "SemanticWarningBrush", "SemanticErrorBrush", "SemanticInfoBrush");

    public static readonly IMultiValueConverter SeverityToBorderBrushConverter =
        new SeverityBrushConverter(
            "SemanticSuccessBrush", "SemanticWarningBrush", "SemanticErrorBrush", "SemanticInfoBrush");
}
