namespace RenlaRa.Desktop.Services;

/// <summary>
/// Extension methods for print-related enums providing display names and dimensions
/// </summary>
public static class PrintExtensions
{
    /// <summary>
    /// Gets the display name for a page orientation
    /// </summary>
    public static string GetDisplayName(this PageOrientation orientation) => orientation switch
    {
        PageOrientation.Portrait => "Portrait",
        PageOrientation.Landscape => "Landscape",
        _ => orientation.ToString()
    };

    /// <summary>
    /// Gets the display name for a paper size
    /// </summary>
    public static string GetDisplayName(this PaperSize size) => size switch
    {
        PaperSize.Letter => "Letter (8.5\" x 11\")",
        PaperSize.Legal => "Legal (8.5\" x 14\")",
        PaperSize.A4 => "A4 (210mm x 297mm)",
        PaperSize.A3 => "A3 (297mm x 420mm)",
        _ => size.ToString()
    };

    /// <summary>
    /// Gets the display name for page margins
    /// </summary>
    public static string GetDisplayName(this PageMargins margins) => margins switch
    {
        PageMargins.Normal => "Normal (1\")",
        PageMargins.Narrow => "Narrow (0.5\")",
        PageMargins.Wide => "Wide (1.5\")",
        PageMargins.None => "None",
        _ => margins.ToString()
    };

    /// <summary>
    /// Gets the display name for a print scaling mode
    /// </summary>
    public static string GetDisplayName(this PrintScalingMode mode) => mode switch
    {
        PrintScalingMode.ShrinkToFit => "Shrink to Fit",
        PrintScalingMode.FitColumnsOnOnePage => "Fit All Columns on One Page",
        PrintScalingMode.FitSheetOnOnePage => "Fit Sheet on One Page",
        PrintScalingMode.NoScaling => "No Scaling",
        _ => mode.ToString()
    };

    /// <summary>
    /// Gets the paper dimensions in inches for a given size and orientation
    /// </summary>
    public static (double Width, double Height) GetDimensionsInInches(this PaperSize size, PageOrientation orientation)
    {
        // Dimensions are portrait width by height in inches. A4 and A3 are millimetre sizes
        // converted, e.g. 210 mm ÷ 25.4 ≈ 8.27. Unknown sizes fall back to Letter.
        var (width, height) = size switch
        {
            PaperSize.Letter => (8.5, 11.0),
            PaperSize.Legal => (8.5, 14.0),
            PaperSize.A4 => (8.27, 11.69),
            PaperSize.A3 => (11.69, 16.54),
            _ => (8.5, 11.0)
        };

        // Landscape swaps the pair, so Letter becomes (11.0, 8.5).
        return orientation == PageOrientation.Landscape
            ? (height, width)  // Swap for landscape
            : (width, height);
    }

    /// <summary>
    /// Gets the margin in inches for a given page margins setting
    /// </summary>
    public static double GetMarginInInches(this PageMargins margins) => margins switch
    {
        PageMargins.Normal => 1.0,
        PageMargins.Narrow => 0.5,
        PageMargins.Wide => 1.5,
        PageMargins.None => 0.0,
        _ => 1.0
    };
}
