namespace RenlaRa.Desktop.Services;

/// <summary>
/// User-selectable settings for the print dialog
/// </summary>
public class PrintSettings
{
    /// <summary>
    /// Page orientation (Portrait or Landscape)
    /// </summary>
    public PageOrientation Orientation { get; set; }

    /// <summary>
    /// Paper size (Letter, Legal, A4, etc.)
    /// </summary>
    public PaperSize PaperSize { get; set; }

    /// <summary>
    /// Page margins
    /// </summary>
    public PageMargins Margins { get; set; }

    /// <summary>
    /// Whether to print in colour or greyscale
    /// </summary>
    public bool ColorMode { get; set; } = true;

    /// <summary>
    /// Number of copies to print
    /// </summary>
    public int Copies { get; set; } = 1;

    /// <summary>
    /// How to scale the content when printing
    /// </summary>
    public PrintScalingMode ScalingMode { get; set; }
}
