using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Guide
{
    /// <summary>
    /// Slide-in panel for the built-in user guide: a pin toggle and close button, a search box with results,
    /// a table of contents grouped by category, and the current topic with a "what it does" section,
    /// a key-capability list, a quick-start walkthrough, pro tips, cross-links to related topics,
    /// and a link to browse all topics.
    /// </summary>
    public partial class UserGuidePanel : UserControl
    {
        /// <summary>
        /// The DataContext is expected to be a UserGuideViewModel, since the markup's compiled
        /// bindings cast to it.
        /// </summary>
        public UserGuidePanel()
        {
            // Loads the paired markup into this control; without it the panel renders empty.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
