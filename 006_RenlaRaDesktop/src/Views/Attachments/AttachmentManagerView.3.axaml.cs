/*
 * Supplies shared templates for the attachment manager view: text templates that show each item as
 * its own text, a type-filter template that shows "All Types" for a null entry, and a horizontal
 * wrap panel. On load, it starts the view model's attachment load.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using RenlaRa.Desktop.ViewModels.Attachments;

namespace RenlaRa.Desktop.Views.Attachments;

public partial class AttachmentManagerView : UserControl
{
    /// <summary>
    /// The empty Binding binds the text to the item itself.
    /// </summary>
    private static readonly IDataTemplate ItemTextTemplate = new FuncDataTemplate<object>((_, _) =>
        new TextBlock { [!TextBlock.TextProperty] = new Binding() });

    private static readonly IDataTemplate SelectedItemTextTemplate = new FuncDataTemplate<object>((_, _) =>
        new TextBlock { [!TextBlock.TextProperty] = new Binding() });

    /// <summary>
    /// TargetNullValue makes a null item display "All Types".
    /// </summary>
    private static readonly IDataTemplate TypeFilterItemTemplate = new FuncDataTemplate<object>((_, _) =>
        new TextBlock { [!TextBlock.TextProperty] = new Binding { TargetNullValue = "All Types" } });

    private static readonly ITemplate<Panel?> WrapItemsPanel = new FuncTemplate<Panel?>(() =>
        new WrapPanel { Orientation = Orientation.Horizontal });

    public AttachmentManagerView()
    {
        InitializeComponent();
    }

    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Loading runs only if the DataContext is already this view model when the control loads;
        // otherwise nothing loads.
        if (DataContext is AttachmentManagerViewModel vm)
            await vm.LoadAttachmentsCommand.ExecuteAsync(null);
    }
}
