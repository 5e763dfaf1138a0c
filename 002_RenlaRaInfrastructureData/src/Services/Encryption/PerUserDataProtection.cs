using Microsoft.AspNetCore.DataProtection;

namespace RenlaRa.Infrastructure.Data.Services.Encryption;

/// <summary>
/// The key ring that protects stored secrets: random keys kept per user under the local app data
/// folder, apart from the company file and the settings file. Built once per process; each
/// service takes its own protector from it by purpose.
/// </summary>
public static class PerUserDataProtection
{
    public static readonly IDataProtectionProvider Provider = DataProtectionProvider.Create(
        new DirectoryInfo(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenlaRa", "keys")),
        builder => builder.SetApplicationName("RenlaRa"));
}
