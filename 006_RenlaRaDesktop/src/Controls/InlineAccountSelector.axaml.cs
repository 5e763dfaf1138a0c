/*
 * Exposes an account list and a selected account as Avalonia styled properties, and lets callers
 * move keyboard focus to the control's combo box.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Controls;

public partial class InlineAccountSelector : UserControl
{
    public static readonly Avalonia.StyledProperty<System.Collections.IEnumerable?> AccountsProperty =
        Avalonia.AvaloniaProperty.Register<InlineAccountSelector, System.Collections.IEnumerable?>(nameof(Accounts));

    /// <summary>
    /// Defaulting to two-way binding means a binding on SelectedAccount writes the user's choice
    /// back to its source without declaring a mode.
    /// </summary>
    public static readonly Avalonia.StyledProperty<object?> SelectedAccountProperty =
        Avalonia.AvaloniaProperty.Register<InlineAccountSelector, object?>(nameof(SelectedAccount), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public InlineAccountSelector()
    {
        InitializeComponent();
    }

    public System.Collections.IEnumerable? Accounts
    {
        get => GetValue(AccountsProperty);
        set => SetValue(AccountsProperty, value);
    }

    public object? SelectedAccount
    {
        get => GetValue(SelectedAccountProperty);
        set => SetValue(SelectedAccountProperty, value);
    }

    public void FocusInput()
    {
        // If no control named AccountComboBox is found, the null-conditional call skips focusing.
        this.FindControl<ComboBox>("AccountComboBox")?.Focus();
    }
}
