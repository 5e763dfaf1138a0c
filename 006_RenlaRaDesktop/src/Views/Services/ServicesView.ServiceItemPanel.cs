/*
 * Creates a new StackPanel whose children are spaced 8 units apart and returns it as a plain
 * object.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;

namespace RenlaRa.Desktop.Views.Services
{
    public partial class ServicesView : UserControl
    {
        // The constructor is the one in ServicesView.axaml.cs.

        private static object BuildServiceItemPanel(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel();
            panel.BeginInit();
            // Template priority lets a local value set later replace this spacing.
            panel.SetValue(StackPanel.SpacingProperty, 8d, BindingPriority.Template);
            panel.EndInit();
            return panel;
        }
    }
}
