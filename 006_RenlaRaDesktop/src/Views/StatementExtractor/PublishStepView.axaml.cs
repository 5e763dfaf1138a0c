/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.StatementExtractor
{
    public partial class PublishStepView : UserControl
    {
        public PublishStepView()
        {
            InitializeComponent();
        }
    }
}
