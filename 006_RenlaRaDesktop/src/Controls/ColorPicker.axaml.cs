/*
 * Shows a set of preset color swatches and records the one picked, exposing the selected hex
 * color, the swatch list and an outside callback as styled properties a parent view can bind. The
 * constructor fills the swatch list and builds SelectColorCommand, which stores a chosen color in
 * SelectedColor and then passes it on to ColorSelectedCommand.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Helpers;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Color Picker Control - Displays preset colors for swatch color picking
/// </summary>
public partial class ColorPicker : UserControl
{
    /// <summary>
    /// The default equals the first entry of DefaultColors, so a fresh picker starts on that
    /// swatch.
    /// </summary>
    public static readonly StyledProperty<string> SelectedColorProperty =
        AvaloniaProperty.Register<ColorPicker, string>(nameof(SelectedColor), "#3B82F6");

    public static readonly StyledProperty<ObservableCollection<string>> ColorsProperty =
        AvaloniaProperty.Register<ColorPicker, ObservableCollection<string>>(nameof(Colors));

    public static readonly StyledProperty<ICommand?> ColorSelectedCommandProperty =
        AvaloniaProperty.Register<ColorPicker, ICommand?>(nameof(ColorSelectedCommand));

    /// <summary>
    /// Available color presets
    /// </summary>
    public static readonly string[] DefaultColors = { 
        "#3B82F6", "#10B981", "#EF4444", "#F59E0B", "#8B5CF6", 
        "#F97316", "#EC4899", "#14B8A6", "#64748B" 
    };

    public string SelectedColor
    {
        get => GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }

    public ObservableCollection<string> Colors
    {
        get => GetValue(ColorsProperty);
        set => SetValue(ColorsProperty, value);
    }

    public ICommand? ColorSelectedCommand
    {
        get => GetValue(ColorSelectedCommandProperty);
        set => SetValue(ColorSelectedCommandProperty, value);
    }

    /// <summary>
    /// Command to handle color selection from button click
    /// </summary>
    public ICommand SelectColorCommand { get; }

    public ColorPicker()
    {
        // Copies the presets into a new collection per instance, so editing one picker's swatches
        // leaves the shared array and other pickers unchanged.
        Colors = new ObservableCollection<string>(DefaultColors);
        SelectColorCommand = new RelayCommand<string>(SelectColor);
        InitializeComponent();
    }

    private void SelectColor(string? color)
    {
        // A null parameter is ignored: SelectedColor keeps its value and the outside command is
        // not called.
        if (color == null) return;
        
        SelectedColor = color;
        // Runs after SelectedColor is updated, so the callback sees the new value; when no command
        // is bound this step is skipped.
        ColorSelectedCommand?.Execute(color);
    }
}
