/*
 * Avalonia user control whose constructor only builds its layout from the paired markup.
 */
namespace RenlaRa.Desktop.Views.Settings {
    using Avalonia.Controls;

    /// <summary>
    /// AIUsageView
    /// </summary>
    public partial class AIUsageView : UserControl {

        public AIUsageView() {
            // Named controls from the markup exist only after this call.
            this.InitializeComponent(true);
        }
    }
}
