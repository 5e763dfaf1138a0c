// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>Process-wide settings.</summary>
public static class Settings
{
    /// <summary>The licence the program declares it uses. The stand-in only keeps the value.</summary>
    public static LicenseType? License { get; set; }
}
