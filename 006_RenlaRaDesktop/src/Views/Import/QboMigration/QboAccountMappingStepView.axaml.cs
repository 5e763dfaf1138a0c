/*
 * Avalonia user control code-behind whose constructor only builds its visual tree from its paired
 * markup.
 */
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboAccountMappingStepView : UserControl
{
    public QboAccountMappingStepView()
    {
        // Must run first so the controls declared in the .axaml exist.
        InitializeComponent();
    }
}
