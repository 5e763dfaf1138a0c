/*
 * Hosts a two-button match prompt whose clicks run commands supplied by the host, each receiving
 * the shared CommandParameter; a click with no bound command does nothing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Windows.Input;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class SmartMatchDisplay : UserControl
{
    public static readonly StyledProperty<ICommand?> ConfirmCommandProperty =
        AvaloniaProperty.Register<SmartMatchDisplay, ICommand?>(nameof(ConfirmCommand));

    public static readonly StyledProperty<ICommand?> RejectCommandProperty =
        AvaloniaProperty.Register<SmartMatchDisplay, ICommand?>(nameof(RejectCommand));

    /// <summary>
    /// One parameter serves both commands, so the host binds the matched item once.
    /// </summary>
    public static readonly StyledProperty<object?> CommandParameterProperty =
        AvaloniaProperty.Register<SmartMatchDisplay, object?>(nameof(CommandParameter));

    public ICommand? ConfirmCommand
    {
        get => GetValue(ConfirmCommandProperty);
        set => SetValue(ConfirmCommandProperty, value);
    }

    public ICommand? RejectCommand
    {
        get => GetValue(RejectCommandProperty);
        set => SetValue(RejectCommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public SmartMatchDisplay()
    {
        InitializeComponent();

        // Handlers read the properties at click time, so commands bound after construction still
        // work; they must follow InitializeComponent, which creates the named buttons.
        ConfirmButton.Click += (_, _) => ConfirmCommand?.Execute(CommandParameter);
        RejectButton.Click += (_, _) => RejectCommand?.Execute(CommandParameter);
    }
}
