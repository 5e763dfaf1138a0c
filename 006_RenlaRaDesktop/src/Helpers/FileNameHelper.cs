namespace RenlaRa.Shared.Utilities;

/// <summary>
/// Builds file names and temp paths from user-entered text (account names, invoice numbers,
/// company file names) so they are valid on every platform.
/// </summary>
public static class FileNameHelper
{
    private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars()
        .Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' })
        .Distinct()
        .ToArray();

    /// <summary>
    /// Replaces each character that a file name may not hold with <paramref name="replacement"/>
    /// ("" drops them) and trims spaces and dots from the ends.
    /// </summary>
    public static string SanitizeFileName(string? name, string replacement = "_")
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        var builder = new System.Text.StringBuilder(name.Length);
        foreach (var c in name)
        {
            if (Array.IndexOf(InvalidChars, c) >= 0 || char.IsControl(c))
                builder.Append(replacement);
            else
                builder.Append(c);
        }

        return builder.ToString().Trim().Trim('.');
    }

    /// <summary>
    /// Joins the non-empty sanitized parts with <paramref name="separator"/> and adds the extension.
    /// </summary>
    public static string BuildSafeFileName(IEnumerable<string?> parts, string separator, string extension)
    {
        var safeParts = parts
            .Select(p => SanitizeFileName(p))
            .Where(p => p.Length > 0);
        return string.Join(separator, safeParts) + extension;
    }

    /// <summary>
    /// A path in the user's temp folder for the sanitized name plus the extension.
    /// </summary>
    public static string GetSafeTempFilePath(string fileName, string extension = "")
    {
        var safeName = SanitizeFileName(fileName);
        if (safeName.Length == 0)
            safeName = Guid.NewGuid().ToString("N");
        return Path.Combine(Path.GetTempPath(), safeName + extension);
    }
}
