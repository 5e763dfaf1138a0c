namespace RenlaRa.Desktop.ViewModels.Chat;

public partial class AIAssistantViewModel
{
    /// <summary>
    /// True once the open conversation has a message; the view shows its start prompt until then.
    /// Raised from the constructor's handler on Messages.
    /// </summary>
    public bool HasMessages => Messages.Count > 0;
}
