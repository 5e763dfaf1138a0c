/*
 * Wraps one export field definition as a selectable, showable entry whose selection and visibility
 * raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Export;

public partial class ColumnSelectionItem : ObservableObject
{
    public ExportFieldDefinition Field { get; }
    public string DisplayName => Field.DisplayName;
    public string Key => Field.Key;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isVisible = true;

    public ColumnSelectionItem(ExportFieldDefinition field, bool isSelected)
    {
        Field = field;
        // Setting the backing field directly gives the initial selection without raising
        // PropertyChanged or any change hook.
        _isSelected = isSelected;
    }
}
