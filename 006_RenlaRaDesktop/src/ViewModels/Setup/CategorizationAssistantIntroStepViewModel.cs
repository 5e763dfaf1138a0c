/*
 * This wizard step introduces categorization with fixed example text and three sample
 * merchant-to-category rules. It exposes only constant data and has no state to save.
 */
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Setup;

public class CategorizationAssistantIntroStepViewModel : ViewModelBase, IWizardStep
{
    public string PayeeMatchExample { get; } = "You categorized 'AMZN MKTP' as Office Supplies before";

    public string AmazonMatchBank { get; } = "AMZN MKTP US*2K4J7 - $47.99";

    public string AmazonMatchItems { get; } = "Wireless Mouse ($24.99) + USB Cable ($22.99)";

    public string AiFinishMessage { get; } = "Still have 23 uncategorized? Click 'Use AI for Remaining' and they're done in seconds.";

    public string ResultSummary { get; } = "Result: 200 transactions categorized in under 2 minutes.\nYou just saved hours of manual data entry.";

    /// <summary>
    /// The rules are exposed read-only so the view can list them, in the order Starbucks, AWS,
    /// USPS.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<ExampleRule> ExampleRules { get; } = new System.Collections.Generic.List<ExampleRule>
    {
        new ExampleRule("Starbucks", "Coffee & Meals"),
        new ExampleRule("AWS", "Software & Hosting"),
        new ExampleRule("USPS", "Shipping & Postage")
    };

    public CategorizationAssistantIntroStepViewModel(WizardState state)
    {
    }

    /// <summary>
    /// The step completes immediately because it writes nothing to the wizard state.
    /// </summary>
    public Task SaveStateAsync() => Task.CompletedTask;
}

/// <summary>
/// Each rule pairs a merchant name with the category label shown for it, and compares by value.
/// </summary>
public record ExampleRule(string Merchant, string Category);
