/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Categories
{
    public partial class MergeCategoryDialog : UserControl
    {
        public MergeCategoryDialog()
        {
            InitializeComponent();
        }
    }
}
