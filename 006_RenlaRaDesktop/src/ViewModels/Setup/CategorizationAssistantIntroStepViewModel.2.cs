using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Setup step presenting the AI categorization assistant options.
/// </summary>
public partial class CategorizationAssistantIntroStepViewModel : SetupStepViewModel
{
    /// <summary>
    /// Curated examples shown in the rules preview card so users see concrete
    /// merchant-to-category mappings before deciding on a source.
    /// </summary>
    public IReadOnlyList<ExampleRule> ExampleRules { get; } = new[]
    {
        new ExampleRule("Amazon Marketplace", "Office Supplies"),
        new ExampleRule("Costco", "Groceries"),
        new ExampleRule("Shell", "Fuel"),
        new ExampleRule("Canada Post", "Postage & Shipping"),
    };
}

/// <summary>
/// A merchant-to-category mapping used to render the rules preview card.
/// </summary>
public sealed class ExampleRule
{
    /// <summary>
    /// Values are stored as given, with no null or empty check.
    /// </summary>
    public ExampleRule(string merchant, string category)
    {
        Merchant = merchant;
        Category = category;
    }

    /// <summary>
    /// Setters are public, so a bound view can change the sample text after construction.
    /// </summary>
    public string Merchant { get; set; }
    public string Category { get; set; }
}
