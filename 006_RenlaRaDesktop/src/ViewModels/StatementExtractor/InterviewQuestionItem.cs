using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// Per-question ViewModel that exposes dynamic layout properties.
/// Active questions expand to show answer controls while collapsed ones show a summary.
/// </summary>
public partial class InterviewQuestionItem : ObservableObject
{
    public string QuestionId { get; init; } = string.Empty;
    public string QuestionText { get; init; } = string.Empty;
    /// <summary>
    /// When no type is given, a question defaults to the yes_no kind.
    /// </summary>
    public string QuestionType { get; init; } = "yes_no";
    public string? DetectedValue { get; init; }
    public string? SignExplanation { get; init; }

    /// <summary>
    /// Toggling this or IsAnswered raises IsVisibleInList as well, because the getter depends on
    /// both.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisibleInList))]
    private bool _isActive;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisibleInList))]
    private bool _isAnswered;

    [ObservableProperty]
    private bool _confirmed;

    [ObservableProperty]
    private bool _showCorrectionInput;

    [ObservableProperty]
    private string _userCorrectedValue = string.Empty;

    [ObservableProperty]
    private string _answerSummary = string.Empty;

    /// <summary>Questions are hidden until the previous one is answered.</summary>
    public bool IsVisibleInList => IsActive || IsAnswered;
}
