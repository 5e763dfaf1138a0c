/*
 * Holds one field's extraction settings for the template editor as observable properties, and
 * converts them to and from the FieldMapping value object. SetCoordinates switches the field to
 * coordinate extraction, and SetValue records an extracted result with its confidence. Clear
 * resets the value, region, anchor, pattern and confidence, but keeps the name, method, direction,
 * page and date format. ToFieldMapping and FromFieldMapping copy the same settings in both
 * directions. DisplayLabel, Value, IsRequired and IsSelected are never carried over. IsConfigured
 * is set true by SetCoordinates and FromFieldMapping and false by Clear, while SetValue sets it
 * true only for a non-blank value.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Import.ValueObjects;

namespace RenlaRa.Desktop.ViewModels.Import.Templates;

/// <summary>
/// ViewModel for field mapping configuration
/// </summary>
public partial class TemplateFieldMappingViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _fieldName = string.Empty;

    [ObservableProperty]
    private string _displayLabel = string.Empty;

    [ObservableProperty]
    private ExtractionMethod _method;

    [ObservableProperty]
    private string _anchorKeyword;

    /// <summary>
    /// Defaults to Right so a new anchor mapping has a direction before the user picks one.
    /// </summary>
    [ObservableProperty]
    private AnchorDirection? _direction = AnchorDirection.Right;

    [ObservableProperty]
    private string _regexPattern;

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

    [ObservableProperty]
    private string _dateFormat;

    [ObservableProperty]
    private string _value;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isConfigured;

    [ObservableProperty]
    private decimal _confidence;

    [ObservableProperty]
    private bool _isRequired;

    /// <summary>
    /// Available extraction methods
    /// </summary>
    public static IReadOnlyList<ExtractionMethod> AvailableMethods { get; } =
        System.Enum.GetValues<ExtractionMethod>().ToList();

    /// <summary>
    /// Available directions
    /// </summary>
    public static IReadOnlyList<AnchorDirection> AvailableDirections { get; } =
        System.Enum.GetValues<AnchorDirection>().ToList();

    public TemplateFieldMappingViewModel()
    {
    }

    /// <summary>
    /// Only the name, label and required flag are set here, so Method keeps the zero default of
    /// ExtractionMethod until a caller changes it.
    /// </summary>
    public TemplateFieldMappingViewModel(string fieldName, string displayLabel, bool isRequired = false)
    {
        FieldName = fieldName;
        DisplayLabel = displayLabel;
        IsRequired = isRequired;
    }

    /// <summary>
    /// Set coordinate region
    /// </summary>
    public void SetCoordinates(int page, decimal x, decimal y, decimal width, decimal height)
    {
        Page = page;
        X = x;
        Y = y;
        Width = width;
        Height = height;
        // Once the method is Coordinate, ToFieldMapping emits this region as long as at least one
        // of X, Y, Width or Height is greater than zero.
        Method = ExtractionMethod.Coordinate;
        IsConfigured = true;
    }

    /// <summary>
    /// Set extracted value
    /// </summary>
    public void SetValue(string value, decimal confidence = 1.0m)
    {
        Value = value;
        Confidence = confidence;
        // A null or whitespace value still gets stored with its confidence, but the field counts
        // as unconfigured; for example, SetValue("  ", 0.9m) leaves IsConfigured false.
        IsConfigured = !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Clear configuration
    /// </summary>
    public void Clear()
    {
        Value = null;
        X = 0;
        Y = 0;
        Width = 0;
        Height = 0;
        AnchorKeyword = null;
        RegexPattern = null;
        Confidence = 0;
        IsConfigured = false;
    }

    /// <summary>
    /// Convert to FieldMapping value object
    /// </summary>
    public FieldMapping ToFieldMapping()
    {
        // Stays null unless the method is Coordinate and the region has a position or a size.
        CoordinateRegion coordinates = null;
        if (Method == ExtractionMethod.Coordinate)
        {
            // A region with no positive component counts as unset. For example, after Clear all
            // four values are 0, so Coordinates stays null even though Method is still Coordinate.
            if (X > 0 || Y > 0 || Width > 0 || Height > 0)
            {
                coordinates = new CoordinateRegion
                {
                    Page = Page,
                    X = X,
                    Y = Y,
                    Width = Width,
                    Height = Height
                };
            }
        }

        return new FieldMapping
        {
            FieldName = FieldName,
            Method = Method,
            AnchorKeyword = AnchorKeyword,
            Direction = Direction,
            RegexPattern = RegexPattern,
            Coordinates = coordinates,
            DateFormat = DateFormat,
            Confidence = Confidence
        };
    }

    /// <summary>
    /// Load from FieldMapping value object
    /// </summary>
    public void FromFieldMapping(FieldMapping mapping)
    {
        FieldName = mapping.FieldName;
        Method = mapping.Method;
        AnchorKeyword = mapping.AnchorKeyword;
        Direction = mapping.Direction;
        RegexPattern = mapping.RegexPattern;
        DateFormat = mapping.DateFormat;
        Confidence = mapping.Confidence;

        // When the mapping has no region, Page, X, Y, Width and Height keep whatever values this
        // instance already held.
        if (mapping.Coordinates != null)
        {
            Page = mapping.Coordinates.Page;
            X = mapping.Coordinates.X;
            Y = mapping.Coordinates.Y;
            Width = mapping.Coordinates.Width;
            Height = mapping.Coordinates.Height;
        }

        // The field is marked configured whatever the loaded method, region or anchor settings
        // are, even when they are empty.
        IsConfigured = true;
    }
}
