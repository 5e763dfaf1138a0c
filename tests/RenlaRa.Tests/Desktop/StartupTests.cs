/*
 * Boots the app's real builder on Avalonia's headless platform in its own thread. A job posted to
 * the UI dispatcher drives the first run: it accepts the agreement, continues on the free tier,
 * creates a company file with the wizard, and then selects every sidebar and footer entry that
 * targets a screen. The test thread waits on Join with a four-minute limit. A failure inside the
 * drive is kept in a captured variable and checked afterwards. Shutting down the lifetime returns
 * control from StartWithClassicDesktopLifetime so that the thread can end.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using RenlaRa.Desktop;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.License;
using RenlaRa.Desktop.ViewModels.Shell;
using RenlaRa.Desktop.ViewModels.Welcome;
using Xunit;

namespace RenlaRa.Tests.Desktop;

/// <summary>
/// Starts the program as Program.Main does (its AppBuilder, the classic desktop lifetime), on the
/// headless platform, with a profile of its own: after the agreement and the licence step, the
/// welcome screen creates a new SQLite company file, the shell opens, and each sidebar entry opens
/// its screen.
/// </summary>
public class StartupTests
{
    [Fact]
    public void Program_starts_on_welcome_and_a_new_company_file_opens_every_sidebar_screen()
    {
        var profile = Directory.CreateTempSubdirectory("renlara-profile-").FullName;
        // HOME and the XDG variables point into the temporary profile, so config and data paths
        // taken from them start empty and the first-run screens appear.
        Environment.SetEnvironmentVariable("HOME", profile);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(profile, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(profile, ".local", "share"));

        Exception? failure = null;
        var opened = new List<string>();
        // StartWithClassicDesktopLifetime blocks until shutdown, so the app runs on its own thread
        // while the test thread waits on Join.
        var ui = new Thread(() =>
        {
            try
            {
                RenlaRa.Desktop.Program.BuildAvaloniaApp()
                    .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true })
                    .AfterSetup(_ => Dispatcher.UIThread.Post(async () =>
                    {
                        // The Shutdown in finally ends the lifetime even after a failure; without
                        // it, Join would wait out the full four minutes.
                        try { await DriveAsync(profile, opened); }
                        catch (Exception ex) { failure = ex; }
                        finally
                        {
                            ((IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!).Shutdown();
                        }
                    }))
                    .StartWithClassicDesktopLifetime([]);
            }
            catch (Exception ex) { failure ??= ex; }
        });
        ui.Start();
        Assert.True(ui.Join(TimeSpan.FromMinutes(4)), "the program did not finish");
        Assert.Null(failure);
        // When fewer than eleven screens open, the message lists the ones that did.
        Assert.True(opened.Count > 10, string.Join(", ", opened));
    }

    private static async Task DriveAsync(string profile, List<string> opened)
    {
        var desktop = (IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!;
        var window = await WaitFor(() => desktop.MainWindow);
        var root = Assert.IsType<RootViewModel>(window.DataContext);

        // First run: the licence agreement is shown over the main window and accepted.
        var eula = await WaitFor(() => desktop.Windows.FirstOrDefault(w => w.DataContext is EulaDialogViewModel));
        await ((EulaDialogViewModel)eula.DataContext!).AcceptCommand.ExecuteAsync(null);

        // Then the licence step, once: the program goes on with the free tier.
        var licence = await WaitFor(() => desktop.Windows.FirstOrDefault(w => w.DataContext is LicenseActivationViewModel));
        ((LicenseActivationViewModel)licence.DataContext!).ContinueFreeCommand.Execute(null);

        var welcome = await WaitFor(() => root.CurrentContent as WelcomeViewModel);
        welcome.CreateNewFileCommand.Execute(null);
        var wizard = Assert.IsType<NewFileWizardViewModel>(welcome.NewFileWizardViewModel);
        wizard.FileName = "Test Company";
        wizard.FolderPath = profile;
        // Presses Next up to 20 times until the wizard reports success; a step that refuses to go
        // on fails with its step number and error message.
        for (var step = 0; step < 20 && !wizard.WasSuccessful; step++)
        {
            Assert.True(wizard.CanGoNext, $"the wizard cannot go on at step {wizard.CurrentStep}: {wizard.ErrorMessage}");
            await wizard.NextCommand.ExecuteAsync(null);
        }
        Assert.True(File.Exists(wizard.FullFilePath));

        var shell = await WaitFor(() => root.CurrentContent as AppShellViewModel);
        // Entries with children are replaced by their children, and entries with no target screen
        // are skipped.
        var entries = shell.NavigationItems.Concat(shell.FooterNavigationItems)
            .SelectMany(item => item.HasChildren ? item.Children : [item])
            .Where(item => item.TargetViewModelType != null)
            .ToList();
        foreach (var entry in entries)
        {
            entry.SelectCommand.Execute(null);
            var screen = await WaitFor(() => shell.CurrentContent?.GetType() == entry.TargetViewModelType ? shell.CurrentContent : null);
            // RunJobs runs pending dispatcher work, such as building the new view, before the
            // layout pass and the visual-tree check.
            Dispatcher.UIThread.RunJobs();
            window.UpdateLayout();
            // The screen's view is in the window, built from its view model.
            Assert.Contains(window.GetVisualDescendants(), v => v is UserControl { DataContext: var dc } && dc == screen);
            opened.Add(screen.GetType().Name);
        }
    }

    /// <summary>
    /// Polls every 50 ms up to 600 times, about 30 seconds, then throws. On the UI thread each
    /// delay resumes through the dispatcher, so UI work runs between polls.
    /// </summary>
    private static async Task<T> WaitFor<T>(Func<T?> probe) where T : class
    {
        for (var i = 0; i < 600; i++)
        {
            if (probe() is { } value)
                return value;
            await Task.Delay(50);
        }
        throw new TimeoutException($"gave up waiting for {typeof(T).Name}");
    }
}
