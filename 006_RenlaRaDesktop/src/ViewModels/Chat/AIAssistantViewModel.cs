/*
 * Drives a chat screen that lists AI providers and stored chat sessions, shows one session's
 * messages, and sends the user's text through MediatR commands and queries. Picking a session
 * through SelectedSession loads that session's messages, provider and mode. Changing SelectedMode
 * on an active session stores the mode and patches the session's sidebar entry. Both paths share
 * the _isSyncingModeFromSession flag, which mutes these change handlers while the code itself sets
 * SelectedSession or SelectedMode, so those updates start no reload or redundant write. CanSend is
 * recomputed and pushed to SendMessageCommand whenever the input, the sending state or the
 * provider changes.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Chat.Commands.CreateChatSession;
using RenlaRa.Application.Chat.Commands.DeleteChatSession;
using RenlaRa.Application.Chat.Commands.SendMessage;
using RenlaRa.Application.Chat.Commands.UpdateChatSessionMode;
using RenlaRa.Application.Chat.DTOs;
using RenlaRa.Application.Chat.Queries.GetChatSessionById;
using RenlaRa.Application.Chat.Queries.GetChatSessions;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Desktop.ViewModels.Chat;

public partial class AIAssistantViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly IChatAIService _chatAIService;

    [ObservableProperty]
    private string _inputMessage = string.Empty;

    [ObservableProperty]
    private ChatAIProviderStatus? _selectedProvider;

    [ObservableProperty]
    private ChatSessionListItemDto? _selectedSession;

    [ObservableProperty]
    private bool _isSending;

    [ObservableProperty]
    private Guid? _currentSessionId;

    [ObservableProperty]
    private ChatMode _selectedMode;

    /// <summary>
    /// Set only around synchronous assignments and reset in finally blocks, so handlers that fire
    /// during those assignments return early, and an exception cannot leave it stuck true.
    /// </summary>
    private bool _isSyncingModeFromSession;

    /// <summary>
    /// Null and Guid.Empty both count as no session, so SendMessageAsync creates a session in
    /// either case.
    /// </summary>
    public bool HasActiveSession => CurrentSessionId is not null && CurrentSessionId != Guid.Empty;

    /// <summary>
    /// For example, input "   " is whitespace, so this is false; it is also false with no selected
    /// provider or one that is unavailable.
    /// </summary>
    public bool CanSend => !IsSending && !string.IsNullOrWhiteSpace(InputMessage) && (SelectedProvider?.IsAvailable ?? false);

    public ObservableCollection<ChatAIProviderStatus> Providers { get; } = [];
    public ObservableCollection<ChatSessionListItemDto> Sessions { get; } = [];
    public ObservableCollection<ChatMessageDto> Messages { get; } = [];

    public IReadOnlyList<ChatMode> AvailableModes { get; } = [ChatMode.General, ChatMode.RenlaRa];

    public AIAssistantViewModel(IMediator mediator, IChatAIService chatAIService, IAIStatusManager aiStatusManager)
    {
        _mediator = mediator;
        _chatAIService = chatAIService;
        // Adding to or clearing Messages raises HasMessages, so its bindings follow every change.
        Messages.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasMessages));
        // The navigation service keeps this view model, so a provider turned on or off in
        // Settings reaches the screen only through this refresh.
        aiStatusManager.AIAvailabilityChanged += (_, _) => Dispatcher.UIThread.Post(LoadProviders);
    }

    public async Task InitializeAsync()
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            LoadProviders();
            await LoadSessionsAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to initialize: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void LoadProviders()
    {
        // The provider kind is captured, and the match below compares Provider values rather than
        // list entries.
        var previous = SelectedProvider?.Provider;
        Providers.Clear();
        var statuses = _chatAIService.GetProviderStatuses();
        foreach (var status in statuses)
        {
            Providers.Add(status);
        }
        // Keep the provider picked before a refresh while it is available, else prefer the first
        // available provider, fall back to the first listed one, and leave this null when there
        // are no providers.
        SelectedProvider = Providers.FirstOrDefault(p => p.Provider == previous && p.IsAvailable)
            ?? Providers.FirstOrDefault(p => p.IsAvailable) ?? Providers.FirstOrDefault();
    }

    private async Task LoadSessionsAsync()
    {
        var query = new GetChatSessionsQuery(false, 0);
        var sessions = await _mediator.Send(query);
        // SelectedSession is not touched here, so it may still hold an entry from before the
        // reload.
        Sessions.Clear();
        foreach (var session in sessions)
        {
            Sessions.Add(session);
        }
    }

    private async Task PersistModeChangeAsync(ChatMode mode)
    {
        if (CurrentSessionId is null)
        {
            return;
        }

        // The id is captured before the await, so the sidebar patch below targets the session
        // whose mode was written even if CurrentSessionId changes meanwhile.
        var sessionId = CurrentSessionId.Value;
        try
        {
            await _mediator.Send(new UpdateChatSessionModeCommand(sessionId, mode));
        }
        catch (Exception ex)
        {
            // On failure SelectedMode keeps the new value while the stored session and the sidebar
            // keep the old one.
            ErrorMessage = $"Failed to update chat mode: {ex.Message}";
            return;
        }

        // Refresh the sidebar entry so the optimistic value persists in the
        // sessions list across session switches.
        var index = -1;
        for (var i = 0; i < Sessions.Count; i++)
        {
            if (Sessions[i].Id == sessionId)
            {
                index = i;
                break;
            }
        }

        if (index < 0)
        {
            return;
        }

        // The with expression copies the entry with only Mode changed; assigning it by index
        // raises a replace notification for the list.
        var updated = Sessions[index] with { Mode = mode };
        // Without the flag, assigning SelectedSession would run OnSelectedSessionChanged and
        // reload the whole session.
        _isSyncingModeFromSession = true;
        try
        {
            Sessions[index] = updated;
            SelectedSession = updated;
        }
        finally
        {
            _isSyncingModeFromSession = false;
        }
    }

    private async Task LoadSessionMessagesAsync(Guid sessionId)
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var session = await _mediator.Send(new GetChatSessionByIdQuery(sessionId));
            // A null result changes nothing, so the previous session and messages stay on screen.
            if (session is not null)
            {
                CurrentSessionId = sessionId;
                Messages.Clear();
                foreach (var message in session.Messages)
                {
                    Messages.Add(message);
                }
                // This becomes null when the session's provider is not in Providers, which makes
                // CanSend false.
                SelectedProvider = Providers.FirstOrDefault(p => p.Provider == session.Provider);

                // Staged load: avoid the SelectedModeChanged -> PersistModeChange
                // path here, which would otherwise write the same value back.
                _isSyncingModeFromSession = true;
                try
                {
                    SelectedMode = session.Mode;
                }
                finally
                {
                    _isSyncingModeFromSession = false;
                }
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to load session: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task NewChatAsync()
    {
        // The create command needs a provider kind, so there is nothing to do without one.
        if (SelectedProvider is null)
        {
            return;
        }

        try
        {
            var command = new CreateChatSessionCommand(
                Title: null,
                Provider: SelectedProvider.Provider,
                Mode: SelectedMode);
            var sessionId = await _mediator.Send(command);
            CurrentSessionId = sessionId;
            Messages.Clear();
            await LoadSessionsAsync();
            // The flag is not set here, so this assignment runs OnSelectedSessionChanged and loads
            // the new session from the store.
            SelectedSession = Sessions.FirstOrDefault(s => s.Id == sessionId);
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to create new chat: {ex.Message}";
        }
    }

    [RelayCommand(CanExecute = nameof(CanSend))]
    private async Task SendMessageAsync()
    {
        // The command can still be run directly, so the input and provider are rechecked; the
        // sending state and availability are not.
        if (string.IsNullOrWhiteSpace(InputMessage) || SelectedProvider is null)
        {
            return;
        }

        if (!HasActiveSession)
        {
            try
            {
                var createCommand = new CreateChatSessionCommand(
                    Title: null,
                    Provider: SelectedProvider.Provider,
                    Mode: SelectedMode);
                var sessionId = await _mediator.Send(createCommand);
                // The new session reaches Sessions only through the reload after the reply
                // arrives.
                CurrentSessionId = sessionId;
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Failed to create chat session: {ex.Message}";
                return;
            }
        }

        // Clearing the input before the await empties the box at once and makes CanSend false.
        var messageContent = InputMessage.Trim();
        InputMessage = string.Empty;

        // The user's message is shown before the reply arrives. With 4 messages already listed it
        // gets OrderIndex 4, and its Id is generated locally.
        var userMessage = new ChatMessageDto
        {
            Id = Guid.NewGuid(),
            Role = Domain.Chat.MessageRole.User,
            Content = messageContent,
            OrderIndex = Messages.Count,
            CreatedAt = DateTime.UtcNow
        };
        Messages.Add(userMessage);

        IsSending = true;
        ErrorMessage = null;

        try
        {
            // The id is non-null here because either HasActiveSession held or a session was just
            // created above.
            var command = new SendMessageCommand(CurrentSessionId!.Value, messageContent);
            var assistantMessage = await _mediator.Send(command);
            Messages.Add(assistantMessage);
            await LoadSessionsAsync();
        }
        catch (Exception ex)
        {
            // On failure the user's message stays in Messages and the typed text is not put back.
            ErrorMessage = $"Failed to send message: {ex.Message}";
        }
        finally
        {
            IsSending = false;
        }
    }

    [RelayCommand]
    private async Task DeleteSessionAsync(ChatSessionListItemDto? session)
    {
        if (session is null)
        {
            return;
        }

        try
        {
            await _mediator.Send(new DeleteChatSessionCommand(session.Id));
            // The open messages are cleared only when the deleted session is the one on screen.
            if (CurrentSessionId == session.Id)
            {
                CurrentSessionId = null;
                Messages.Clear();
            }
            await LoadSessionsAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to delete session: {ex.Message}";
        }
    }

    [RelayCommand]
    private void DismissError() => ClearError();

    [RelayCommand]
    private async Task CopyMessageAsync(ChatMessageDto? message)
    {
        if (message is null || string.IsNullOrEmpty(message.Content))
        {
            return;
        }

        try
        {
            // The clipboard is reached only under a classic desktop lifetime; in any other
            // lifetime the copy does nothing.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                await lifetime.MainWindow!.Clipboard!.SetTextAsync(message.Content);
            }
        }
        catch
        {
            // 复制失败时静默忽略，避免影响用户体验
        }
    }

    [RelayCommand]
    private void SelectSession(ChatSessionListItemDto? session)
    {
        // Null is ignored. Selecting an equal entry again raises no change, so no reload happens.
        if (session is not null)
        {
            SelectedSession = session;
        }
    }

    partial void OnSelectedProviderChanged(ChatAIProviderStatus? value)
    {
        OnPropertyChanged(nameof(CanSend));
        // Bound controls re-query CanSend through the command's CanExecute.
        SendMessageCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedSessionChanged(ChatSessionListItemDto? value)
    {
        // Set during internal updates from PersistModeChangeAsync and LoadSessionMessagesAsync, so
        // those updates do not reload the session.
        if (_isSyncingModeFromSession)
        {
            return;
        }

        if (value is not null)
        {
            // Fire-and-forget; LoadSessionMessagesAsync reports its own failures through
            // ErrorMessage.
            _ = LoadSessionMessagesAsync(value.Id);
        }
    }

    partial void OnInputMessageChanged(string value)
    {
        OnPropertyChanged(nameof(CanSend));
        SendMessageCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsSendingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanSend));
        SendMessageCommand.NotifyCanExecuteChanged();
    }

    partial void OnCurrentSessionIdChanged(Guid? value)
    {
        OnPropertyChanged(nameof(HasActiveSession));
    }

    partial void OnSelectedModeChanged(ChatMode value)
    {
        if (_isSyncingModeFromSession)
        {
            return;
        }

        // Without an active session, the mode stays local and is passed to the next
        // CreateChatSessionCommand.
        if (!HasActiveSession)
        {
            return;
        }

        // Fire-and-forget; PersistModeChangeAsync catches its own failures and reports them
        // through ErrorMessage.
        _ = PersistModeChangeAsync(value);
    }
}
