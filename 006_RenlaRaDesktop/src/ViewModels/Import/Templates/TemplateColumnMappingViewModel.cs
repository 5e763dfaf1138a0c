/*
 * Holds how one statement field is found in an imported file: by column index, by header and value
 * patterns, or by a rectangle on a page. It converts to and from the ColumnMapping value object.
 * SetCoordinates or a mapping that carries a region marks the rectangle as configured. Only a
 * configured rectangle with positive size is written back out.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Domain.Import.ValueObjects;
using System.Collections.Generic;

namespace RenlaRa.Desktop.ViewModels.Import.Templates;

/// <summary>
/// ViewModel for visual template column mapping editor.
/// </summary>
public partial class TemplateColumnMappingViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _fieldName = string.Empty;

    [ObservableProperty]
    private string _displayLabel = string.Empty;

    [ObservableProperty]
    private int? _columnIndex;

    [ObservableProperty]
    private string? _headerPattern;

    [ObservableProperty]
    private string? _valuePattern;

    [ObservableProperty]
    private string? _sampleValue;

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Pages start at 1 by default.
    /// </summary>
    [ObservableProperty]
    private int _page = 1;

    [ObservableProperty]
    private decimal _x;

    [ObservableProperty]
    private decimal _y;

    [ObservableProperty]
    private decimal _width;

    [ObservableProperty]
    private decimal _height;

    /// <summary>
    /// Set only by SetCoordinates or by loading a mapping with a region, and never cleared inside
    /// this class.
    /// </summary>
    [ObservableProperty]
    private bool _isConfigured;

    /// <summary>
    /// A fixed list of nine field keys, all lower-case.
    /// </summary>
    public static IReadOnlyList<string> StandardFieldNames { get; } = new[]
    {
        "date", "description", "amount", "debit", "credit", "balance", "reference", "category", "memo"
    };

    public TemplateColumnMappingViewModel()
    {
    }

    public TemplateColumnMappingViewModel(string fieldName, string displayLabel)
    {
        FieldName = fieldName;
        DisplayLabel = displayLabel;
    }

    public void SetCoordinates(int page, decimal x, decimal y, decimal width, decimal height)
    {
        Page = page;
        X = x;
        Y = y;
        Width = width;
        Height = height;
        // Marks the region as set even when width or height is zero, although ToColumnMapping
        // would then omit it.
        IsConfigured = true;
    }

    public ColumnMapping ToColumnMapping()
    {
        CoordinateRegion? headerRegion = null;
        // A zero or negative width or height yields no header region, even when IsConfigured is
        // true.
        if (IsConfigured && Width > 0 && Height > 0)
        {
            headerRegion = new CoordinateRegion
            {
                Page = Page,
                X = X,
                Y = Y,
                Width = Width,
                Height = Height
            };
        }

        return new ColumnMapping
        {
            FieldName = FieldName,
            ColumnIndex = ColumnIndex,
            HeaderPattern = HeaderPattern,
            ValuePattern = ValuePattern,
            HeaderRegion = headerRegion
        };
    }

    public void FromColumnMapping(ColumnMapping mapping)
    {
        FieldName = mapping.FieldName;
        // Capitalizes only the first character, so "amount" becomes "Amount". An empty FieldName
        // throws here, because index 0 does not exist.
        DisplayLabel = char.ToUpper(mapping.FieldName[0]) + mapping.FieldName[1..];
        ColumnIndex = mapping.ColumnIndex;
        HeaderPattern = mapping.HeaderPattern;
        ValuePattern = mapping.ValuePattern;

        // Without a region, the existing page, coordinates and IsConfigured keep their previous
        // values rather than being reset.
        if (mapping.HeaderRegion != null)
        {
            Page = mapping.HeaderRegion.Page;
            X = mapping.HeaderRegion.X;
            Y = mapping.HeaderRegion.Y;
            Width = mapping.HeaderRegion.Width;
            Height = mapping.HeaderRegion.Height;
            IsConfigured = true;
        }
    }
}
