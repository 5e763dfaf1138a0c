/*
 * Copies the bundled sample ledger into the system temp folder and returns the copy's path. It
 * looks for the file first in the app's Assets folder and then beside the executable.
 */
namespace RenlaRa.Desktop.Services;

public class SampleDatabaseService : ISampleDatabaseService
{
    private const string SampleFileName = "SampleData.oledger";

    public System.Threading.Tasks.Task<string> DeploySampleDatabaseAsync()
    {
        var exeDir = System.AppContext.BaseDirectory;
        var sampleDir = System.IO.Path.Combine(exeDir, "Assets");
        var sampleDbPath = System.IO.Path.Combine(sampleDir, SampleFileName);

        if (!System.IO.File.Exists(sampleDbPath))
        {
            sampleDbPath = System.IO.Path.Combine(exeDir, SampleFileName);
        }

        if (!System.IO.File.Exists(sampleDbPath))
        {
            throw new System.InvalidOperationException(
                "Sample database 'SampleData.oledger' not found in application directory. Expected at: " + sampleDbPath);
        }

        // The copy has a fixed name and overwrite is on, so each call replaces the previous temp
        // copy along with any changes made to it.
        var deployedPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), SampleFileName);
        System.IO.File.Copy(sampleDbPath, deployedPath, true);

        return System.Threading.Tasks.Task.FromResult(deployedPath);
    }
}
