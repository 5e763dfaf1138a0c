/*
 * Adds a single flag to the banking view that records whether a drag is in progress; it starts out
 * false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Input;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using FluentAvalonia.UI.Media.Animation;
using RenlaRa.Desktop.ViewModels.Shell;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    private bool _isDragging = false;
}
