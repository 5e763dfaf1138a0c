/*
 * Keeps the questions list scrolled to its end as the interview grows. When the data context
 * becomes a VerifyBalancesStepViewModel, the view listens to its Questions collection and to each
 * question's property changes. Questions added later are hooked up as they arrive. Any such change
 * posts a deferred scroll to the end.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using RenlaRa.Desktop.ViewModels.StatementExtractor;

namespace RenlaRa.Desktop.Views.StatementExtractor;

public partial class VerifyBalancesStepView : UserControl
{
    public VerifyBalancesStepView()
    {
        InitializeComponent();

        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is VerifyBalancesStepViewModel vm)
        {
            // Needed so that questions added after binding also get their property-change handler.
            vm.Questions.CollectionChanged += OnQuestionsChanged;

            // Subscribe to individual question property changes
            foreach (var question in vm.Questions)
            {
                question.PropertyChanged += OnQuestionPropertyChanged;
            }
        }
    }

    private void OnQuestionsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            foreach (var item in e.NewItems)
            {
                if (item is InterviewQuestionItem question)
                {
                    question.PropertyChanged += OnQuestionPropertyChanged;
                }
            }
        }

        // Runs on every collection change, removals included, not only when items are added.
        ScrollToBottom();
    }

    private void OnQuestionPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two properties trigger a scroll, so other edits to a question leave the
        // scroll position alone.
        if (e.PropertyName is nameof(InterviewQuestionItem.IsActive) or
            nameof(InterviewQuestionItem.IsVisibleInList))
        {
            ScrollToBottom();
        }
    }

    private void ScrollToBottom()
    {
        // Background priority runs after layout, so the scroll extent already includes the new
        // content.
        Dispatcher.UIThread.Post(() =>
        {
            // If the named control is not found, nothing happens.
            this.FindControl<ScrollViewer>("QuestionsScrollViewer")?.ScrollToEnd();
        }, DispatcherPriority.Background);
    }
}
