/*
 * Turns a PrintableDocument's PDF bytes into something the user can print or keep.
 * ShowPrintPreviewAsync shows a preview dialog, and the settings it returns lead into PrintAsync.
 * PrintAsync writes the bytes to a timestamped file in the temp folder and hands that file to the
 * operating system. ExportToPdfAsync writes the same bytes to a path the caller chooses. Opening
 * the file is tried per platform through a chain of fallbacks that ends with showing the
 * containing folder, and failures are logged through Serilog and returned as false instead of
 * thrown.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Avalonia.Platform.Storage;
using RenlaRa.Desktop.Views.Dialogs;
using Serilog;

namespace RenlaRa.Desktop.Services;

public class PrintService : IPrintService
{
    public async System.Threading.Tasks.Task<bool> ShowPrintPreviewAsync(PrintableDocument document, Avalonia.Controls.Window? parentWindow = null)
    {
        var dialog = new PrintPreviewDialog(document);
        // With an owner window the dialog is modal and its result decides the outcome: a null
        // result returns false, and the short-circuit && runs PrintAsync only for non-null
        // settings.
        if (parentWindow is not null)
        {
            var result = await dialog.ShowDialog<PrintSettings?>(parentWindow);
            return result is not null && await PrintAsync(document, result);
        }
        
        // Without an owner the dialog is shown modeless and true is returned at once, so this
        // result says nothing about whether anything was printed.
        dialog.Show();
        return true;
    }

    public async System.Threading.Tasks.Task<bool> PrintAsync(PrintableDocument document, PrintSettings settings)
    {
        try
        {
            var pdfBytes = document.GetPdfBytes();
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                Log.Warning("No PDF content available for printing");
                return false;
            }

            var safeName = SanitizeFileName(document.Title);
            // The timestamp has one-second resolution, so printing the same title twice within one
            // second reuses the path, and File.WriteAllBytesAsync overwrites the earlier file.
            var tempPath = Path.Combine(
                Path.GetTempPath(), 
                $"RenlaRa_{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
            
            await File.WriteAllBytesAsync(tempPath, pdfBytes);
            Log.Information("Saved PDF for printing: {Path}", tempPath);

            var success = await TryOpenPdfAsync(tempPath);
            
            // The file stays in the temp folder whether or not it opened, so the logged path lets
            // the user find it by hand.
            if (!success)
            {
                Log.Warning("Could not open PDF automatically. File saved at: {Path}", tempPath);
            }

            return success;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Print operation failed");
            return false;
        }
    }

    private async System.Threading.Tasks.Task<bool> TryOpenPdfAsync(string filePath)
    {
        try
        {
            // Platforms other than Windows, macOS and Linux fall through to false, as do
            // exceptions thrown by the helpers.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return await TryOpenPdfWindowsAsync(filePath);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return TryOpenPdfMacOS(filePath);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return TryOpenPdfLinux(filePath);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to open PDF: {Path}", filePath);
        }

        return false;
    }

    /// <summary>
    /// Tries four steps in order and stops at the first that works: the shell print verb, the shell
    /// open verb, Explorer with the file selected, and then the folder itself. Process.Start
    /// returns null when no new process was started, and that also moves on to the next step.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> TryOpenPdfWindowsAsync(string filePath)
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true,
                Verb = "print"
            };
            
            var process = Process.Start(psi);
            if (process != null)
            {
                Log.Information("Sent PDF to printer via shell");
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Debug(ex, "Print verb failed, trying open");
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true,
                Verb = "open"
            };
            
            var process = Process.Start(psi);
            if (process != null)
            {
                Log.Information("Opened PDF in default viewer");
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Debug(ex, "Open verb failed, trying explorer");
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{filePath}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            
            // The returned process is not checked here, so reaching this line without an exception
            // counts as success.
            Process.Start(psi);
            Log.Information("Opened folder containing PDF");
            return true;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not open folder with explorer");
        }

        try
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = directory,
                    UseShellExecute = true
                });
                Log.Information("Opened temp folder");
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not open folder");
        }

        return false;
    }

    private bool TryOpenPdfMacOS(string filePath)
    {
        try
        {
            // ArgumentList passes the path as one argument, so spaces in it need no quoting.
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = "open",
                ArgumentList = { filePath },
                UseShellExecute = false,
                CreateNoWindow = true
            });

            if (process != null)
            {
                Log.Information("Opened PDF on macOS");
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to open PDF on macOS");
        }

        // Falls back to opening the temp folder and counts it as success if Process.Start does not
        // throw; a path with no directory passes an empty argument.
        try
        {
            var directory = Path.GetDirectoryName(filePath);
            Process.Start("open", new[] { directory ?? string.Empty });
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool TryOpenPdfLinux(string filePath)
    {
        try
        {
            // Uses the same two-step pattern as macOS, with xdg-open: first the file, then its
            // folder.
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = "xdg-open",
                ArgumentList = { filePath },
                UseShellExecute = false,
                CreateNoWindow = true
            });

            if (process != null)
            {
                Log.Information("Opened PDF on Linux");
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to open PDF on Linux");
        }

        try
        {
            var directory = Path.GetDirectoryName(filePath);
            Process.Start("xdg-open", new[] { directory ?? string.Empty });
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes directly to the caller's path with no temp copy and no opening step; an existing file
    /// there is replaced, and any I/O error becomes false.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ExportToPdfAsync(PrintableDocument document, string filePath)
    {
        try
        {
            var pdfBytes = document.GetPdfBytes();
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                Log.Warning("No PDF content available for export");
                return false;
            }

            await File.WriteAllBytesAsync(filePath, pdfBytes);
            Log.Information("Exported PDF to: {Path}", filePath);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to export PDF to {Path}", filePath);
            return false;
        }
    }

    /// <summary>
    /// Splits the title on the platform's invalid file-name characters, drops the empty pieces,
    /// joins the rest with underscores and keeps at most 50 characters. For example, "Q1//Summary"
    /// splits into "Q1" and "Summary" and becomes "Q1_Summary". A null or empty title gives
    /// "Report", but a title made only of invalid characters gives an empty string.
    /// </summary>
    private static string SanitizeFileName(string? fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return "Report";

        var invalidChars = Path.GetInvalidFileNameChars();
        var sanitized = string.Join("_", fileName.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));
        return sanitized.Length > 50 ? sanitized[..50] : sanitized;
    }
}
