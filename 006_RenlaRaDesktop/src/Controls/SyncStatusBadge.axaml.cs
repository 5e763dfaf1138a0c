/*
 * Displays a bank sync summary as a user control. The sync state, last sync time and the counts of
 * syncing accounts and issues are bindable styled properties. Whenever any of those four changes,
 * the control rewrites its own status and tooltip strings from them. The boolean state flags are
 * read straight from State, and a clickable command is exposed as one more styled property.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Global Sync Status Component
/// 
/// Persistent UI element showing bank synchronization status.
/// Features:
/// - Color-coded status indicator (green=idle, amber=issues, red=error)
/// - Last sync time display
/// - Click command binding
/// - Progress ring when syncing
/// </summary>
public partial class SyncStatusBadge : UserControl
{
    /// <summary>
    /// Decides which branch of UpdateStatusText runs, and each of the four boolean flags below is
    /// derived from it.
    /// </summary>
    public static readonly StyledProperty<GlobalSyncState> StateProperty =
        AvaloniaProperty.Register<SyncStatusBadge, GlobalSyncState>(nameof(State));

    /// <summary>
    /// This default matches the text UpdateStatusText writes for an idle state with no last sync
    /// time, so the badge reads the same before any change arrives.
    /// </summary>
    public static readonly StyledProperty<string> StatusTextProperty =
        AvaloniaProperty.Register<SyncStatusBadge, string>(nameof(StatusText), "Not synced");

    public static readonly StyledProperty<string> TooltipTextProperty =
        AvaloniaProperty.Register<SyncStatusBadge, string>(nameof(TooltipText), "Bank sync status");

    public static readonly StyledProperty<DateTime?> LastSyncTimeProperty =
        AvaloniaProperty.Register<SyncStatusBadge, DateTime?>(nameof(LastSyncTime));

    /// <summary>
    /// Only read while State is Syncing; values above one switch to the plural message that names
    /// the count.
    /// </summary>
    public static readonly StyledProperty<int> SyncingCountProperty =
        AvaloniaProperty.Register<SyncStatusBadge, int>(nameof(SyncingCount), 0);

    public static readonly StyledProperty<int> IssuesCountProperty =
        AvaloniaProperty.Register<SyncStatusBadge, int>(nameof(IssuesCount), 0);

    public GlobalSyncState State
    {
        get => GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public string StatusText
    {
        get => GetValue(StatusTextProperty);
        set => SetValue(StatusTextProperty, value);
    }

    public string TooltipText
    {
        get => GetValue(TooltipTextProperty);
        set => SetValue(TooltipTextProperty, value);
    }

    public DateTime? LastSyncTime
    {
        get => GetValue(LastSyncTimeProperty);
        set => SetValue(LastSyncTimeProperty, value);
    }

    public int SyncingCount
    {
        get => GetValue(SyncingCountProperty);
        set => SetValue(SyncingCountProperty, value);
    }

    public int IssuesCount
    {
        get => GetValue(IssuesCountProperty);
        set => SetValue(IssuesCountProperty, value);
    }

    public ICommand? ClickCommand
    {
        get => GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public bool IsIdle => State == GlobalSyncState.Idle;
    public bool IsSyncing => State == GlobalSyncState.Syncing;
    public bool HasIssues => State == GlobalSyncState.HasIssues;
    public bool HasError => State == GlobalSyncState.Error;

    public SyncStatusBadge()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Writes to StatusText and TooltipText also arrive here, but they are not in the watched set,
    /// so the update does not recurse.
    /// </summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == StateProperty || 
            change.Property == LastSyncTimeProperty ||
            change.Property == SyncingCountProperty ||
            change.Property == IssuesCountProperty)
        {
            UpdateStatusText();
            RaisePropertyChanged(nameof(IsIdle));
            RaisePropertyChanged(nameof(IsSyncing));
            RaisePropertyChanged(nameof(HasIssues));
            RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>
    /// The text is computed only when a watched property changes, so a relative time such as
    /// minutes ago stays as computed until the next change.
    /// </summary>
    private void UpdateStatusText()
    {
        switch (State)
        {
            case GlobalSyncState.Syncing:
                StatusText = SyncingCount > 1 
                    ? $"Syncing {SyncingCount} accounts..." 
                    : "Syncing...";
                TooltipText = "Bank sync in progress";
                break;

            case GlobalSyncState.HasIssues:
                // Counts above one give the plural form, and any other value shows the singular
                // text.
                StatusText = IssuesCount > 1 
                    ? $"{IssuesCount} issues" 
                    : "1 issue";
                TooltipText = "Click to view sync issues";
                break;

            case GlobalSyncState.Error:
                StatusText = "Sync issue";
                TooltipText = "Click to fix sync problems";
                break;

            case GlobalSyncState.Idle:
            default:
                if (LastSyncTime.HasValue)
                {
                    // LastSyncTime is subtracted from UtcNow, so it is expected in UTC; a local
                    // time would skew the age by the zone offset.
                    var timeSince = DateTime.UtcNow - LastSyncTime.Value;
                    // The thresholds cascade and each cast truncates. For example, 90 minutes
                    // fails the under-60 test, gives 1.5 hours and shows Synced 1h ago, while 59.9
                    // minutes shows Synced 59m ago.
                    if (timeSince.TotalMinutes < 1)
                        StatusText = "Just synced";
                    else if (timeSince.TotalMinutes < 60)
                        StatusText = $"Synced {(int)timeSince.TotalMinutes}m ago";
                    else if (timeSince.TotalHours < 24)
                        StatusText = $"Synced {(int)timeSince.TotalHours}h ago";
                    else
                        StatusText = $"Synced {(int)timeSince.TotalDays}d ago";
                    
                    // The g format gives the current culture's short date and short time.
                    TooltipText = $"Last synced: {LastSyncTime.Value:g}";
                }
                else
                {
                    StatusText = "Not synced";
                    TooltipText = "No bank connections configured";
                }
                break;
        }
    }

    private void RaisePropertyChanged(string propertyName)
    {
    }

    // Command property for click handling
    public static readonly StyledProperty<ICommand?> ClickCommandProperty =
        AvaloniaProperty.Register<SyncStatusBadge, ICommand?>(nameof(ClickCommand));
}
