/*
 * Runs a budget creation wizard in steps. The first Next moves from step 1 to step 2 and relabels
 * the buttons. The second Next, once the name is non-blank, moves to step 3 and sends a newly
 * generated budget id on the default weak-reference messenger. The step, the name and the
 * processing flag all feed CanGoNext, and each one re-raises the Next command's CanExecute so a
 * bound button enables and disables as the wizard moves on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RenlaRa.Application.Exceptions;
using RenlaRa.Application.Features.Budgets.Commands.CreateBudgetFromWizard;
using RenlaRa.Application.Features.Budgets.Queries.GetBudgetsList;
using RenlaRa.Application.Features.Categories.Queries.GetCategoriesList;
using RenlaRa.Domain.Categorization;
using MediatR;

namespace RenlaRa.Desktop.ViewModels.Budgets;

/// <summary>
/// Message sent on the default messenger when the wizard finishes; it carries the id generated in
/// GoNextAsync.
/// </summary>
public record WizardComplete(Guid NewBudgetId);
public record WizardCancel();

public partial class BudgetWizardViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private const string DefaultMonthlyBudgetName = "Monthly Budget";

    /// <summary>
    /// Steps 1 and 2 are the ones Next moves through; 3 is set once submission begins. Each change
    /// re-evaluates CanGoNext and the Next command's enabled state.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyCanExecuteChangedFor(nameof(GoNextCommand))]
    private int _currentStep = 1;

    /// <summary>
    /// Starts with the default name so step 2 can be submitted at once; clearing it to blank or
    /// whitespace disables Next on step 2.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyCanExecuteChangedFor(nameof(GoNextCommand))]
    private string _name = DefaultMonthlyBudgetName;

    [ObservableProperty]
    private DateOnly _startDate;

    [ObservableProperty]
    private DateOnly? _endDate;

    private bool _hasIncomeData;

    public bool HasIncomeData
    {
        get => _hasIncomeData;
        private set => SetProperty(ref _hasIncomeData, value);
    }

    [ObservableProperty]
    private decimal _monthlyIncome;

    [ObservableProperty]
    private decimal _monthlySalary;

    private string _backButtonText = "Cancel";

    public string BackButtonText
    {
        get => _backButtonText;
        private set => SetProperty(ref _backButtonText, value);
    }

    private string _nextButtonText = "Next";

    public string NextButtonText
    {
        get => _nextButtonText;
        private set => SetProperty(ref _nextButtonText, value);
    }

    /// <summary>
    /// Blocks Next on every step except 2, whose rule checks only the form fields.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyCanExecuteChangedFor(nameof(GoNextCommand))]
    private bool _isProcessing;

    public int Count => 4;

    public IAsyncRelayCommand GoNextCommand { get; }

    public BudgetWizardViewModel(IMediator mediator, Guid accountId)
    {
        _mediator = mediator;
        // Defaults the start date to today's local date.
        StartDate = DateOnly.FromDateTime(DateTime.Now);
        GoNextCommand = new AsyncRelayCommand(GoNextAsync, () => CanGoNext);
    }

    /// <summary>
    /// On step 2 the name must be non-blank; on any other step Next is enabled whenever no submit
    /// is in progress.
    /// </summary>
    public bool CanGoNext => CurrentStep switch
    {
        2 => !string.IsNullOrWhiteSpace(Name) && StartDate >= DateOnly.MinValue,
        _ => !IsProcessing
    };

    /// <summary>
    /// Step 1 only advances and relabels the buttons, and step 2 submits. Any later step, or step 2
    /// with a blank name, returns without effect, so clicks after completion do nothing.
    /// </summary>
    private async Task GoNextAsync()
    {
        if (CurrentStep == 1)
        {
            CurrentStep = 2;
            BackButtonText = "Back";
            NextButtonText = "Create Budget";
            return;
        }

        if (CurrentStep != 2 || !CanGoNext)
        {
            return;
        }

        // Processing is raised before the move to step 3, so when the step change re-queries
        // CanGoNext, the default branch already sees the submit as running.
        IsProcessing = true;
        CurrentStep = 3;

        try
        {
            var newBudgetId = Guid.NewGuid();
            
            WeakReferenceMessenger.Default.Send(new WizardComplete(newBudgetId));
        }
        finally
        {
            // Reset in finally so the flag clears even if a message recipient throws during Send.
            IsProcessing = false;
        }
    }
}
