/*
 * Code-behind for a category detail panel. Each handler turns an edit in a ComboBox, ToggleSwitch,
 * NumericUpDown, name box or Yes/No button into a change on a CategoryTreeItemViewModel, then
 * calls that view model's OnInlineSave callback if one is set. Leaf handlers act only when the
 * panel's DataContext has no children, and parent handlers act only when it has children.
 * Subcategory handlers instead take the view model from the sender's own DataContext. All handlers
 * share the _suppressSave flag, which OnDataContextChanged raises so that selection and toggle
 * events fired while bindings refresh cause no save.
 */
using System;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.ViewModels.Categories;
using RenlaRa.Domain.Categorization;
using System.ComponentModel;
using System.Linq;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryDetailPanel : UserControl
{
    /// <summary>
    /// Items offered by the usage ComboBoxes; the usage handlers copy the selected string into
    /// UsageType unchanged.
    /// </summary>
    public static readonly string[] UsageTypeOptions = ["Personal", "Business", "Not Set"];

    /// <summary>
    /// Every CategoryType enum value, cast from the untyped Array that Enum.GetValues returns so
    /// the ComboBoxes can bind to a typed array.
    /// </summary>
    public static readonly CategoryType[] CategoryTypeOptions =
        (CategoryType[])Enum.GetValues(typeof(CategoryType));

    /// <summary>
    /// True from a DataContext change until the dispatcher runs the posted reset; every handler
    /// returns early while it is set.
    /// </summary>
    private bool _suppressSave;

    public CategoryDetailPanel()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        // Programmatically setting ComboBox.SelectedItem from the ViewModel during
        // DataContext binding fires SelectionChanged events that immediately call setters,
        // which saves garbage values to the database. Suppress all setter-triggered saves
        // during the DataContext binding phase.
        _suppressSave = true;
        base.OnDataContextChanged(e);
        // Posting the reset queues it behind work already waiting on the UI thread, so the
        // binding-driven SelectionChanged and toggle events that follow the base call still see
        // the flag set; clearing it directly here would let those events save.
        Dispatcher.UIThread.Post(() => _suppressSave = false);
    }

    private void OnNameLostFocus(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        // Name edits save on focus loss rather than per keystroke, and this is the only handler
        // that passes true as the callback's second argument.
        if (DataContext is CategoryTreeItemViewModel vm)
            vm.OnInlineSave?.Invoke(vm, true);
    }

    private void OnCategoryTypeChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_suppressSave) return;
        // Leaf-only: when the item has children, the parent handlers below respond to the same
        // fields instead.
        if (DataContext is CategoryTreeItemViewModel vm && !vm.HasChildren)
        {
            // SelectedItem can be null or of another type while the list changes; the pattern
            // match then skips both the assignment and the save.
            if (sender is ComboBox combo && combo.SelectedItem is CategoryType type)
            {
                vm.Type = type;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnUsageTypeChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && !vm.HasChildren)
        {
            if (sender is ComboBox combo && combo.SelectedItem is string usage)
            {
                vm.UsageType = usage;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnTaxDeductibleToggled(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && !vm.HasChildren)
        {
            if (sender is ToggleSwitch toggle)
            {
                // A fixed Guid parsed from a constant string marks the item as tax deductible;
                // checked stores it, while unchecked or indeterminate (IsChecked null) stores
                // null.
                var systemId = Guid.Parse("11111111-1111-1111-1111-111111111111");
                vm.TaxCategoryId = toggle.IsChecked == true ? systemId : (Guid?)null;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnHiddenToggled(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && !vm.HasChildren)
        {
            if (sender is ToggleSwitch toggle)
            {
                vm.IsHidden = toggle.IsChecked == true;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnDeductiblePercentChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && !vm.HasChildren)
        {
            // A cleared NumericUpDown gives a null Value; in that case DeductiblePercent keeps its
            // old value and nothing is saved.
            if (sender is NumericUpDown numeric && numeric.Value.HasValue)
            {
                vm.DeductiblePercent = numeric.Value.Value;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    // === Parent Category Detail Handlers ===

    private void OnParentCategoryTypeChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_suppressSave) return;
        // Parent counterpart of the leaf handlers, gated on HasChildren so a single edit never
        // writes through both paths.
        if (DataContext is CategoryTreeItemViewModel vm && vm.HasChildren)
        {
            if (sender is ComboBox combo && combo.SelectedItem is CategoryType type)
            {
                // Update parent
                vm.Type = type;
                vm.OnInlineSave?.Invoke(vm, false);

                // Cascade to subcategories
                foreach (var sub in vm.GetAllDescendants())
                {
                    sub.Type = type;
                    sub.OnInlineSave?.Invoke(sub, false);
                }
            }
        }
    }

    private void OnParentUsageTypeChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && vm.HasChildren)
        {
            if (sender is ComboBox combo && combo.SelectedItem is string usage)
            {
                // Unlike the type handler, the usage, tax, percent and hidden handlers here update
                // the parent alone and do not cascade.
                vm.UsageType = usage;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnParentTaxDeductibleToggled(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && vm.HasChildren)
        {
            if (sender is ToggleSwitch toggle)
            {
                var systemId = Guid.Parse("11111111-1111-1111-1111-111111111111");
                vm.TaxCategoryId = toggle.IsChecked == true ? systemId : (Guid?)null;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnParentDeductiblePercentChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && vm.HasChildren)
        {
            if (sender is NumericUpDown numeric && numeric.Value.HasValue)
            {
                vm.DeductiblePercent = numeric.Value.Value;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnParentHiddenToggled(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        if (DataContext is CategoryTreeItemViewModel vm && vm.HasChildren)
        {
            if (sender is ToggleSwitch toggle)
            {
                vm.IsHidden = toggle.IsChecked == true;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    // === Subcategory Expander Handlers ===

    private static CategoryTreeItemViewModel? GetSubcategoryVm(object? sender)
    {
        // Controls inside the subcategory expander are bound to their own subcategory item, so the
        // sender's DataContext, not the panel's, picks the row to update; the result is null if
        // the sender is not a Control or its context is another type.
        return (sender as Control)?.DataContext as CategoryTreeItemViewModel;
    }

    private void OnSubcategoryUsageTypeChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_suppressSave) return;
        if (GetSubcategoryVm(sender) is { } vm)
        {
            if (sender is ComboBox combo && combo.SelectedItem is string usage)
            {
                vm.UsageType = usage;
                vm.OnInlineSave?.Invoke(vm, false);
            }
        }
    }

    private void OnSubcategoryTaxDeductibleYes(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        // Yes/No buttons act only when the value actually changes, so a repeated click on the
        // current choice causes no extra save.
        if (GetSubcategoryVm(sender) is { } vm && !vm.IsTaxDeductible)
        {
            var systemId = Guid.Parse("11111111-1111-1111-1111-111111111111");
            vm.TaxCategoryId = systemId;
            vm.OnInlineSave?.Invoke(vm, false);
        }
    }

    private void OnSubcategoryTaxDeductibleNo(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        if (GetSubcategoryVm(sender) is { } vm && vm.IsTaxDeductible)
        {
            vm.TaxCategoryId = null;
            vm.OnInlineSave?.Invoke(vm, false);
        }
    }

    /// <summary>
    /// Same change-only guard as the tax buttons, applied to IsHidden.
    /// </summary>
    private void OnSubcategoryHiddenYes(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        if (GetSubcategoryVm(sender) is { } vm && !vm.IsHidden)
        {
            vm.IsHidden = true;
            vm.OnInlineSave?.Invoke(vm, false);
        }
    }

    private void OnSubcategoryHiddenNo(object? sender, RoutedEventArgs e)
    {
        if (_suppressSave) return;
        if (GetSubcategoryVm(sender) is { } vm && vm.IsHidden)
        {
            vm.IsHidden = false;
            vm.OnInlineSave?.Invoke(vm, false);
        }
    }

    // === Shared Converters ===

    public static readonly PillBackgroundConverter BoolToPillBrushConverter = new();
    /// <summary>
    /// Like the background converter above, a single static instance shared by every panel and
    /// exposed for bindings to reference.
    /// </summary>
    public static readonly PillForegroundConverter BoolToPillForegroundConverter = new();
}
