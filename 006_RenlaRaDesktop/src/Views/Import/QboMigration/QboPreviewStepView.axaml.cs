/*
 * Avalonia user control code-behind whose only work is loading its paired markup when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls.Primitives;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboPreviewStepView : UserControl
{
    public QboPreviewStepView()
    {
        // Builds the control tree from the .axaml layout; without it the control stays empty.
        InitializeComponent();
    }
}
