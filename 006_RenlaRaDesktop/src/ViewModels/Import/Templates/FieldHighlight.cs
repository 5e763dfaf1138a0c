using Avalonia.Media;

namespace RenlaRa.Desktop.ViewModels.Import.Templates;

/// <summary>One template-mapped field rectangle, with the brushes used to fill and outline it.</summary>
public record FieldHighlight(string FieldName, double Left, double Top, double Width, double Height,
    IBrush Fill, IBrush Stroke);
