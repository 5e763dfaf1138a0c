using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// One entry of a wizard's step strip. A step is completed, current (active) or pending; the
/// wizard moves these flags as the user goes forward and back.
/// </summary>
public class WizardStep : ObservableObject
{
    private int _stepNumber;
    private string _title = string.Empty;
    private bool _isActive;
    private bool _isCompleted;
    private bool _isLast;
    private bool _isVisible = true;

    /// <summary>Number shown in the step's circle.</summary>
    public int StepNumber
    {
        get => _stepNumber;
        set
        {
            if (SetProperty(ref _stepNumber, value))
                OnPropertyChanged(nameof(Number));
        }
    }

    /// <summary>The step number under the name some step strips bind.</summary>
    public int Number => StepNumber;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (SetProperty(ref _isActive, value))
            {
                OnPropertyChanged(nameof(IsCurrent));
                OnPropertyChanged(nameof(IsPending));
            }
        }
    }

    public bool IsCompleted
    {
        get => _isCompleted;
        set
        {
            if (SetProperty(ref _isCompleted, value))
                OnPropertyChanged(nameof(IsPending));
        }
    }

    /// <summary>The current step (same as <see cref="IsActive"/>).</summary>
    public bool IsCurrent => IsActive;

    /// <summary>Neither reached nor done yet.</summary>
    public bool IsPending => !IsActive && !IsCompleted;

    /// <summary>The last step draws no connector after it.</summary>
    public bool IsLast
    {
        get => _isLast;
        set
        {
            if (SetProperty(ref _isLast, value))
                OnPropertyChanged(nameof(IsLastStep));
        }
    }

    public bool IsLastStep => IsLast;

    /// <summary>A step that does not apply to the current flow is hidden from the strip.</summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }
}
