/*
 * Checks that on the feedback step, typing feedback text enables the wizard's next action, and
 * that the CanGoNext change is announced through PropertyChanged.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Desktop.ViewModels.StatementExtractor;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class StatementExtractorWizardTests
{
    [Fact]
    public void Typing_feedback_enables_regenerate_on_the_feedback_step()
    {
        // CurrentStepIndex 4 is set in the initializer. The test first asserts that CanGoNext is
        // false there before any feedback is typed.
        var wizard = new StatementExtractorWizardViewModel(null!, null!, NullLogger<StatementExtractorWizardViewModel>.Instance)
        {
            CurrentStepIndex = 4
        };
        var raised = new List<string?>();
        wizard.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        Assert.False(wizard.CanGoNext);

        wizard.FeedbackStep.UserFeedback = "Dates are one day off";

        Assert.True(wizard.CanGoNext);
        Assert.Contains(nameof(wizard.CanGoNext), raised);
    }
}
