/*
 * Avalonia user control whose constructor loads the content declared in its paired markup file.
 */
namespace RenlaRa.Desktop.Views.Setup
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Markup.Xaml;
    public partial class BackupSetupStepView : global::Avalonia.Controls.UserControl
    {
        public BackupSetupStepView()
        {
            // Without this call the markup is never loaded and the control shows nothing.
            this.InitializeComponent();
        }
    }
}
