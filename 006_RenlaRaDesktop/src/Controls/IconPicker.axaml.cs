/*
 * A user control that offers emoji icons to choose from and records the choice. Icons starts as a
 * copy of DefaultIcons. When SelectIconCommand runs with an icon, the icon is stored in
 * SelectedIcon and the same string is then passed to whatever IconSelectedCommand the host has
 * bound.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace RenlaRa.Desktop.Controls;

public partial class IconPicker : UserControl
{
    /// <summary>
    /// The default "🏷️" is also the last entry of DefaultIcons, so the starting value is one of the
    /// listed choices.
    /// </summary>
    public static readonly StyledProperty<string> SelectedIconProperty =
        AvaloniaProperty.Register<IconPicker, string>(nameof(SelectedIcon), "🏷️");

    public static readonly StyledProperty<ObservableCollection<string>> IconsProperty =
        AvaloniaProperty.Register<IconPicker, ObservableCollection<string>>(nameof(Icons));

    public static readonly StyledProperty<ICommand> IconSelectedCommandProperty =
        AvaloniaProperty.Register<IconPicker, ICommand>(nameof(IconSelectedCommand));

    public string SelectedIcon
    {
        get => GetValue(SelectedIconProperty);
        set => SetValue(SelectedIconProperty, value);
    }

    public ObservableCollection<string> Icons
    {
        get => GetValue(IconsProperty);
        set => SetValue(IconsProperty, value);
    }

    public ICommand IconSelectedCommand
    {
        get => GetValue(IconSelectedCommandProperty);
        set => SetValue(IconSelectedCommandProperty, value);
    }

    /// <summary>
    /// Getter-only and assigned in the constructor before InitializeComponent, so it already exists
    /// when the markup loads.
    /// </summary>
    public ICommand SelectIconCommand { get; }

    public static readonly string[] DefaultIcons =
    [
        // Food & dining
        "🍎", "🍕", "🍔", "🥗", "☕", "🍺", "🍷", "🍽️",
        // Shopping
        "🛍️", "👕", "👟", "💄",
        // Entertainment
        "🎮", "📱", "💻", "📚",
        // Home & utilities
        "🏠", "🔧", "💡", "🛋️", "🧹", "🌱",
        // Transport
        "🚗", "⛽", "🚌", "✈️", "🚲", "🛵",
        // Health & fitness
        "💊", "🏥", "🏋️", "💇",
        // Finance
        "💰", "💳", "📈", "🏦", "💵", "💼", "📊", "📝", "🖨️",
        // Misc
        "⭐", "🎁", "🎉", "❓", "📂", "🏷️"
    ];

    public IconPicker()
    {
        // A new ObservableCollection is built from the array, so adding or removing icons leaves
        // the shared static array unchanged.
        Icons = new ObservableCollection<string>(DefaultIcons);
        SelectIconCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<string>(SelectIcon);
        InitializeComponent();
    }

    private void SelectIcon(string? icon)
    {
        // A null parameter is ignored, which leaves SelectedIcon and the host command untouched.
        if (icon == null)
            return;
        SelectedIcon = icon;
        // Runs after SelectedIcon is updated, so the host already sees the new value. It is
        // skipped when no command is bound.
        IconSelectedCommand?.Execute(icon);
    }
}
