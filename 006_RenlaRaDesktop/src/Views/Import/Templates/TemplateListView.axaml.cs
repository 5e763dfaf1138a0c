using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Import.Templates;

namespace RenlaRa.Desktop.Views.Import.Templates;

/// <summary>
/// View for managing PDF statement templates.
/// </summary>
public partial class TemplateListView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the TemplateListView.
    /// </summary>
    public TemplateListView()
    {
        this.InitializeComponent();
        // The top level is only reachable once the control is in the visual tree, so the view
        // model's TopLevel is assigned on attach rather than in the constructor.
        this.AttachedToVisualTree += (_, _) =>
        {
            if (this.DataContext is TemplateListViewModel vm)
            {
                var topLevel = TopLevel.GetTopLevel(this);
                // A detached or not-yet-rooted control yields null, leaving any earlier TopLevel
                // in place.
                if (topLevel is not null)
                {
                    vm.TopLevel = topLevel;
                }
            }
        };
    }
}
