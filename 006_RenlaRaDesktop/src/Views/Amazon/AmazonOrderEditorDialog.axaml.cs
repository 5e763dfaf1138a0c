/*
 * Avalonia user control whose constructor just loads its paired AXAML layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Amazon {
    public partial class AmazonOrderEditorDialog : UserControl {
        public AmazonOrderEditorDialog() {
            InitializeComponent();
        }
    }
}
