/*
 * Avalonia view for the PDF selection step that hands its hosting top level to its view model once
 * it joins the visual tree.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.StatementExtractor;

public partial class SelectPdfStepView : UserControl
{
    public SelectPdfStepView()
    {
        InitializeComponent();
    }

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        // Nothing is passed if the DataContext is another type or is set only after attachment.
        if (DataContext is ViewModels.StatementExtractor.SelectPdfStepViewModel vm)
        {
            vm.TopLevel = TopLevel.GetTopLevel(this);
        }
    }

}
