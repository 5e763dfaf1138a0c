// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

/// <summary>A page size in points.</summary>
public class PageSize
{
    public float Width { get; }
    public float Height { get; }

    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    /// <summary>The same sheet turned sideways.</summary>
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

/// <summary>Paper sizes, in points.</summary>
public static class PageSizes
{
    public static PageSize Letter => new(612, 792);
    public static PageSize Legal => new(612, 1008);
    public static PageSize A4 => new(595.28f, 841.89f);
    public static PageSize A3 => new(841.89f, 1190.55f);
}

/// <summary>Named colours (Material Design palette values).</summary>
public static class Colors
{
    public static Color White => new(0xFFFFFFFF);
    public static Color Black => new(0xFF000000);
    public static Color Transparent => new(0x00000000);

    public static class Grey
    {
        public static Color Lighten3 => new(0xFFEEEEEE);
        public static Color Medium => new(0xFF9E9E9E);
        public static Color Darken1 => new(0xFF757575);
    }

    public static class Red
    {
        public static Color Medium => new(0xFFF44336);
        public static Color Darken2 => new(0xFFD32F2F);
    }

    public static class Green
    {
        public static Color Darken2 => new(0xFF388E3C);
    }
}
