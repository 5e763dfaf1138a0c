/*
 * Mirrors the shared wizard state into bindable properties for the feedback step. The constructor
 * copies any clarification question and the earlier feedback entries once, and CanProceed becomes
 * true when the user types feedback that is not blank.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// Step 6: Display AI results and collect user feedback for refinement.
/// </summary>
public partial class FeedbackStepViewModel : ViewModelBase
{
    private readonly StatementExtractorWizardState _state;

    /// <summary>
    /// NotifyPropertyChangedFor raises a change for CanProceed on every edit, so bound controls
    /// re-check it as the user types.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private string _userFeedback = string.Empty;

    [ObservableProperty]
    private string? _clarificationQuestion;

    [ObservableProperty]
    private bool _hasClarificationQuestion;

    public ObservableCollection<string> FeedbackHistory { get; } = new();

    public bool CanProceed => !string.IsNullOrWhiteSpace(UserFeedback);
    public int IterationCount => _state.IterationCount;

    public FeedbackStepViewModel(StatementExtractorWizardState state)
    {
        _state = state;

        if (!string.IsNullOrEmpty(state.ClarificationQuestion))
        {
            ClarificationQuestion = state.ClarificationQuestion;
            HasClarificationQuestion = true;
        }

        foreach (var fb in state.FeedbackHistory)
            FeedbackHistory.Add(fb);
    }
}
