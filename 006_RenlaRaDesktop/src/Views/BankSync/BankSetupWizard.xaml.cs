/*
 * Builds parts of the bank setup wizard's sync-step display in code: fresh converter instances, a
 * horizontal row for a finished step, and a wrapping container for step rows. The row reads Label
 * and Description from its DataContext and colors every child with SemanticSuccessBrush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Services;
using FluentSymbol = FluentIcons.Common.Symbol;
using FluentSymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class BankSetupWizard : UserControl
{
    private const FluentSymbol CompletedStepSymbol = (FluentSymbol)81;

    /// <summary>
    /// Each factory returns a new converter per call, so no instance is shared between bindings.
    /// </summary>
    private static SyncProgressToColorConverter CreateSyncProgressToColorConverter()
    {
        return new SyncProgressToColorConverter();
    }

    private static SyncProgressToIconConverter CreateSyncProgressToIconConverter()
    {
        return new SyncProgressToIconConverter();
    }

    private static StepCompletedToColorConverter CreateStepCompletedToColorConverter()
    {
        return new StepCompletedToColorConverter();
    }

    private static Control BuildCompletedStep()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6d,
            Margin = new Thickness(0d, 2d, 0d, 2d)
        };

        var icon = new FluentSymbolIcon
        {
            Symbol = CompletedStepSymbol,
            FontSize = 12d
        };
        // A dynamic resource binding lets the icon follow runtime changes to SemanticSuccessBrush.
        icon.Bind(global::FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
        panel.Children.Add(icon);

        var label = new TextBlock();
        // nameof keeps these paths tied to the SyncStep property names.
        label.Bind(TextBlock.TextProperty, new Binding(nameof(UnifiedSyncService.SyncStep.Label)));
        label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
        panel.Children.Add(label);

        var description = new TextBlock();
        description.Bind(TextBlock.TextProperty, new Binding(nameof(UnifiedSyncService.SyncStep.Description)));
        description.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
        // The description uses the same brush as the label, so lower opacity is what sets it
        // apart.
        description.Opacity = 0.7;
        panel.Children.Add(description);

        return panel;
    }

    private static Panel BuildStepsPanel()
    {
        // Rows wrap onto new lines when the width runs out.
        return new WrapPanel
        {
            Orientation = Orientation.Horizontal
        };
    }
}
