// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using System.Globalization;

namespace QuestPDF.Infrastructure;

/// <summary>Licence kinds a program can declare.</summary>
public enum LicenseType
{
    Community,
    Professional,
    Enterprise
}

/// <summary>Length units; lengths are kept in points (1/72 inch).</summary>
public enum Unit
{
    Point,
    Inch
}

/// <summary>A slot in the layout tree that takes exactly one element.</summary>
public interface IContainer
{
}

/// <summary>A table cell slot; its span can be set before content goes in.</summary>
public interface ITableCellContainer : IContainer
{
}

/// <summary>The document being composed; each Page call adds one page sequence.</summary>
public interface IDocumentContainer
{
    void Page(Action<Fluent.PageDescriptor> handler);
}

/// <summary>A document that composes its own pages.</summary>
public interface IDocument
{
    void Compose(IDocumentContainer container);
    DocumentMetadata GetMetadata();
}

/// <summary>Descriptive fields of a document.</summary>
public class DocumentMetadata
{
    public string? Title { get; set; }
    public string? Author { get; set; }
    public string? Subject { get; set; }
    public string? Creator { get; set; }
    public string? Producer { get; set; }
    public DateTimeOffset CreationDate { get; set; } = DateTimeOffset.Now;
}

/// <summary>Pixel size handed to an image generated at layout size.</summary>
public readonly record struct ImageSize(int Width, int Height);

/// <summary>An ARGB colour; hex strings (#RGB, #RRGGBB, #AARRGGBB) convert to it.</summary>
public readonly struct Color : IEquatable<Color>
{
    public uint Argb { get; }

    public Color(uint argb) => Argb = argb;

    public byte Alpha => (byte)(Argb >> 24);
    public byte Red => (byte)(Argb >> 16);
    public byte Green => (byte)(Argb >> 8);
    public byte Blue => (byte)Argb;

    public static Color FromHex(string hex)
    {
        ArgumentNullException.ThrowIfNull(hex);
        var h = hex.Trim().TrimStart('#');
        if (h.Length == 3 || h.Length == 4)
            h = string.Concat(h.Select(c => new string(c, 2)));
        if (h.Length == 6)
            h = "FF" + h;
        if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            throw new ArgumentException($"'{hex}' is not a hex colour", nameof(hex));
        return new Color(argb);
    }

    /// <summary>The same colour with another alpha (0 transparent, 255 opaque).</summary>
    public Color WithAlpha(byte alpha) => new((Argb & 0x00FFFFFFu) | ((uint)alpha << 24));

    public static implicit operator Color(string hex) => FromHex(hex);

    public static implicit operator string(Color color) => color.ToString();

    /// <summary>"#RRGGBB" for opaque colours, else "#AARRGGBB"; FromHex reads both back.</summary>
    public override string ToString() =>
        Alpha == 255 ? $"#{Argb & 0xFFFFFF:X6}" : $"#{Argb:X8}";

    public bool Equals(Color other) => Argb == other.Argb;
    public override bool Equals(object? obj) => obj is Color c && Equals(c);
    public override int GetHashCode() => (int)Argb;
    public static bool operator ==(Color a, Color b) => a.Equals(b);
    public static bool operator !=(Color a, Color b) => !a.Equals(b);
}

/// <summary>
/// Text style: unset values are taken from the page's default style, then from the base style
/// (12 pt, black, regular).
/// </summary>
public sealed class TextStyle
{
    internal float? Size { get; private init; }
    internal Color? Color { get; private init; }
    internal bool? IsBold { get; private init; }
    internal bool? IsItalic { get; private init; }

    internal static TextStyle Default { get; } = new();

    public TextStyle FontSize(float value) => Copy(size: value);
    public TextStyle FontColor(Color value) => Copy(color: value);

    internal TextStyle Copy(float? size = null, Color? color = null, bool? bold = null, bool? italic = null) => new()
    {
        Size = size ?? Size,
        Color = color ?? Color,
        IsBold = bold ?? IsBold,
        IsItalic = italic ?? IsItalic
    };

    /// <summary>Values set here win; unset ones come from <paramref name="fallback"/>.</summary>
    internal TextStyle Over(TextStyle fallback) => fallback.Copy(Size, Color, IsBold, IsItalic);
}
