/*
 * Computes this machine's fingerprint once and returns it either alone or paired with the machine
 * name. The raw ID is read for the current platform, replaced by machine and user names when
 * missing or unreadable, then trimmed, prefixed and hashed with SHA-256 into hex.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Derives a stable fingerprint from the operating system's machine ID: MachineGuid on Windows,
/// IOPlatformUUID on macOS, /etc/machine-id on Linux. Where none can be read it falls back to the
/// machine and user names.
/// </summary>
public sealed partial class MachineIdentifier : IMachineIdentifier
{
    /// <summary>
    /// Lazy caches the first result, so later calls never re-read the registry, run ioreg or open
    /// files again.
    /// </summary>
    private readonly Lazy<string> _fingerprint = new(ComputeFingerprint);

    /// <inheritdoc />
    public MachineInfo GetMachineInfo() => new()
    {
        Fingerprint = GetFingerprint(),
        MachineName = Environment.MachineName
    };

    /// <inheritdoc />
    public string GetFingerprint() => _fingerprint.Value;

    private static string ComputeFingerprint()
    {
        var machineId = ReadMachineId();
        // An empty or whitespace ID, such as a blank machine-id file, also takes the name
        // fallback.
        if (string.IsNullOrWhiteSpace(machineId))
            machineId = Environment.MachineName + ":" + Environment.UserName;

        // Trim drops the trailing newline of the Linux file, so "abc\n" and "abc" hash alike; the
        // 32 hash bytes become 64 uppercase hex characters.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes("RenlaRa:License:" + machineId.Trim()));
        return Convert.ToHexString(hash);
    }

    private static string? ReadMachineId()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                return key?.GetValue("MachineGuid") as string;
            }

            if (OperatingSystem.IsMacOS())
            {
                using var process = Process.Start(new ProcessStartInfo("ioreg", "-rd1 -c IOPlatformExpertDevice")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                });
                // All output is read before waiting for exit, so a full output pipe cannot stall
                // the child process.
                var output = process?.StandardOutput.ReadToEnd() ?? string.Empty;
                process?.WaitForExit();
                var match = PlatformUuid().Match(output);
                return match.Success ? match.Groups[1].Value : null;
            }

            // The first path that exists wins, even if its content is blank.
            foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(path))
                    return File.ReadAllText(path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                       or System.ComponentModel.Win32Exception or System.Security.SecurityException)
        {
            // Unreadable machine ID: fall back to the machine and user names.
        }

        return null;
    }

    /// <summary>
    /// Group 1 captures the quoted value after "IOPlatformUUID" = in the ioreg output.
    /// </summary>
    [GeneratedRegex("\"IOPlatformUUID\"\\s*=\\s*\"([^\"]+)\"")]
    private static partial Regex PlatformUuid();
}
