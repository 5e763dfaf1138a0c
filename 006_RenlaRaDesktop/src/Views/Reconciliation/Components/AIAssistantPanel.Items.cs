using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reconciliation;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class AIAssistantPanel
{
    // Suggestion cards come from SuggestionItemTemplate; the card reads the suggestion through its
    // DataContext, and this panel resolves the converters it needs.
    private Control BuildSuggestionItem(ReconciliationSuggestion suggestion) => SuggestionItemTemplate.Build(this);
}
