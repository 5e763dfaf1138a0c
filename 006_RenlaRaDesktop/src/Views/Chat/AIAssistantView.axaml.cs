/*
 * Code-behind for a chat view that initializes its view model on load, follows DataContext changes
 * so it listens to only the current view model, and scrolls the message list to the bottom when
 * messages, the selected session or the sending state change. It also re-renders every markdown
 * viewer when the app theme changes. Scrolling and re-rendering are posted at Background priority,
 * so they run after pending layout work. Detaching from the visual tree removes both event
 * handlers.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Markdown.Avalonia;
using RenlaRa.Desktop.ViewModels.Chat;
using System.ComponentModel;
using System.Linq;

namespace RenlaRa.Desktop.Views.Chat;

public partial class AIAssistantView : UserControl
{
    /// <summary>
    /// The view model currently subscribed to, kept so its handler can be removed when DataContext
    /// changes or the control detaches.
    /// </summary>
    private AIAssistantViewModel? _viewModel;

    public AIAssistantView()
    {
        InitializeComponent();

        Loaded += async (_, _) =>
        {
            // Initialization happens only if DataContext is already this view model type when the
            // control loads.
            if (DataContext is AIAssistantViewModel vm)
            {
                await vm.InitializeAsync();
            }
        };

        DataContextChanged += OnDataContextChanged;

        // Re-render markdown content after a theme switch by toggling MarkdownScrollViewer.Markdown.
        if (Avalonia.Application.Current != null)
        {
            Avalonia.Application.Current.ActualThemeVariantChanged += OnThemeChanged;
        }
    }

    private void OnThemeChanged(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // Force MarkdownScrollViewer to re-render with the current theme brushes by
            // toggling its Markdown source.
            foreach (var viewer in this.GetVisualDescendants().OfType<MarkdownScrollViewer>().ToList())
            {
                var current = viewer.Markdown;
                // Viewers with null or empty text are skipped.
                if (!string.IsNullOrEmpty(current))
                {
                    // Clearing first makes the next assignment a real change, so the viewer
                    // rebuilds with current brushes.
                    viewer.Markdown = string.Empty;
                    viewer.Markdown = current;
                }
            }
        }, DispatcherPriority.Background);
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // Unsubscribe from old view model
        if (_viewModel != null)
        {
            // Unsubscribing the old view model stops it from still triggering scrolls.
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // Subscribe to new view model
        if (DataContext is AIAssistantViewModel vm)
        {
            _viewModel = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
        else
        {
            _viewModel = null;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AIAssistantViewModel.Messages) ||
            e.PropertyName == nameof(AIAssistantViewModel.SelectedSession) ||
            e.PropertyName == nameof(AIAssistantViewModel.IsSending))
        {
            ScrollToBottom();
        }
    }

    private void ScrollToBottom()
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (MessagesScrollViewer != null)
            {
                // The largest offset is extent minus viewport; for example, content 1200 high in a
                // 400 viewport gives 800. Zero or less means everything fits, so the offset stays
                // unchanged.
                var scrollHeight = MessagesScrollViewer.Extent.Height - MessagesScrollViewer.Viewport.Height;
                if (scrollHeight > 0)
                {
                    MessagesScrollViewer.Offset = new Avalonia.Vector(0, scrollHeight);
                }
            }
        }, DispatcherPriority.Background);
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (Avalonia.Application.Current != null)
        {
            Avalonia.Application.Current.ActualThemeVariantChanged -= OnThemeChanged;
        }

        base.OnDetachedFromVisualTree(e);
    }
}
