// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using PdfSharp.Fonts;

namespace QuestPDF.Drawing;

/// <summary>
/// Font resolver for PDFsharp (which finds no fonts by itself on Linux): every family name maps to
/// one sans-serif family found among the system fonts (Liberation Sans, Arial, DejaVu Sans
/// Condensed or DejaVu Sans, the first installed), else to the Segoe WP fonts bundled with
/// PDFsharp. A missing bold or italic face is simulated from the regular one.
/// </summary>
public sealed class SystemFontResolver : IFontResolver
{
    private const string Regular = "standin-regular";
    private const string Bold = "standin-bold";
    private const string Italic = "standin-italic";
    private const string BoldItalic = "standin-bolditalic";

    private static readonly string[][] Families =
    {
        new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf", "LiberationSans-Italic.ttf", "LiberationSans-BoldItalic.ttf" },
        new[] { "arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf" },
        new[] { "Arial.ttf", "Arial Bold.ttf", "Arial Italic.ttf", "Arial Bold Italic.ttf" },
        new[] { "DejaVuSansCondensed.ttf", "DejaVuSansCondensed-Bold.ttf", "DejaVuSansCondensed-Oblique.ttf", "DejaVuSansCondensed-BoldOblique.ttf" },
        new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf" }
    };

    private readonly Lazy<string?[]> _files = new(FindFamily);

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var files = _files.Value;
        if (files.All(f => f == null))
            return new FontResolverInfo(bold ? Bold : Regular, false, italic);

        var index = (bold ? 1 : 0) + (italic ? 2 : 0);
        if (files[index] != null)
            return new FontResolverInfo(new[] { Regular, Bold, Italic, BoldItalic }[index]);
        if (bold && italic && files[1] != null)
            return new FontResolverInfo(Bold, false, true);
        if (italic && files[2] != null)
            return new FontResolverInfo(Italic, bold, false);
        return new FontResolverInfo(bold && files[1] != null ? Bold : Regular, bold && files[1] == null, italic);
    }

    public byte[]? GetFont(string faceName)
    {
        var files = _files.Value;
        var index = faceName switch { Bold => 1, Italic => 2, BoldItalic => 3, _ => 0 };
        var path = files[index] ?? files[0];
        if (path != null)
            return File.ReadAllBytes(path);
        return index == 1
            ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold
            : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
    }

    private static string?[] FindFamily()
    {
        var directories = FontDirectories().Where(Directory.Exists).ToList();
        var all = directories
            .SelectMany(d => SafeEnumerate(d))
            .GroupBy(Path.GetFileName, StringComparer.Ordinal)
            .ToDictionary(g => g.Key!, g => g.First(), StringComparer.Ordinal);

        foreach (var family in Families)
        {
            if (!all.TryGetValue(family[0], out var regular)) continue;
            return family.Select((name, i) => i == 0 ? regular : all.GetValueOrDefault(name)).ToArray();
        }
        return new string?[4];
    }

    private static IEnumerable<string> FontDirectories()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        yield return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        yield return "/usr/share/fonts";
        yield return "/usr/local/share/fonts";
        yield return Path.Combine(home, ".fonts");
        yield return Path.Combine(home, ".local/share/fonts");
        yield return "/Library/Fonts";
        yield return "/System/Library/Fonts/Supplemental";
    }

    private static IEnumerable<string> SafeEnumerate(string directory)
    {
        try
        {
            return Directory.EnumerateFiles(directory, "*.ttf", SearchOption.AllDirectories).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Array.Empty<string>();
        }
    }
}
