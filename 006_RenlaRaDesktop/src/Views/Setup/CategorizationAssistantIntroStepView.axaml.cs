/*
 * A user control whose visible content is built entirely from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Setup;

public partial class CategorizationAssistantIntroStepView : UserControl
{
    public CategorizationAssistantIntroStepView()
    {
        // Without this load, the control's children from markup would never be created.
        AvaloniaXamlLoader.Load(this);
    }
}
