/*
 * Drives a visible Chrome window through Playwright to download two Amazon business reports,
 * orders and then reconciliation, and returns their CSV text. SyncAsync picks a date preset with
 * ChooseDateRange, launches a persistent browser context and checks once for a sign-in page. Then,
 * for each report, it navigates, selects the preset with SelectDateRangeAsync, triggers the
 * download and reads it back through a temp file. Both reports use the same page in sequence.
 * Failures other than cancellation come back as an AmazonAutoSyncResult with ErrorMessage set, and
 * the browser is always released in finally.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Playwright;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Automates downloading Amazon B2B Orders + Reconciliation reports using a
/// persistent Chromium session.
/// </summary>
public sealed class AmazonAutoSyncService : IAmazonAutoSyncService
{
    private readonly ILogger<AmazonAutoSyncService> _logger;
    private readonly IPlaywrightDriverService _playwrightDriver;

    private const string OrdersReportUrl =
        "https://www.amazon.com/b2b/aba/reports?reportType=items_report_1&dateSpanSelection=MONTH_TO_DATE&ref=hpr_redirect_report";
    private const string ReconciliationReportUrl =
        "https://www.amazon.com/b2b/aba/reports?reportType=reconciliations_report&dateSpanSelection=MONTH_TO_DATE&ref=hpr_redirect_report";

    // data-testid is shared across both report types.
    private const string DateRangeSelector = "#date_range_selector__range";
    private const string GenerateReportButton = "[data-testid='download-csv-file']";

    /// <summary>
    /// Used when the last order date is unknown or the needed span exceeds 84 days; the text must
    /// match a label in the page's dropdown, since SelectDateRangeAsync finds options by their
    /// text.
    /// </summary>
    private const string DefaultDateRangeOption = "Past 12 months";
    /// <summary>
    /// Added to the age of the last order so that orders near the edge of a preset still fall
    /// inside it.
    /// </summary>
    private const int BufferDays = 7;

    // Persistent Chromium profile shared across runs — user only logs in once.
    private static readonly string ProfileDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "RenlaRa",
        "amazon-automation-profile");

    public AmazonAutoSyncService(
        ILogger<AmazonAutoSyncService> logger,
        IPlaywrightDriverService playwrightDriver)
    {
        _logger = logger;
        _playwrightDriver = playwrightDriver;
    }

    /// <summary>
    /// lastOrderDate only affects which preset is chosen, and progress receives the user-facing
    /// status lines; on success the result holds both CSV strings.
    /// </summary>
    public async Task<AmazonAutoSyncResult> SyncAsync(
        DateOnly? lastOrderDate = null,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Declared outside try so finally can release whatever was created before a failure;
        // either may still be null if an earlier step threw.
        IPlaywright? playwright = null;
        IBrowserContext? context = null;

        try
        {
            // The profile folder must exist before the persistent context opens it;
            // CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(ProfileDir);

            var dateRangeOption = ChooseDateRange(lastOrderDate);
            progress?.Report($"Starting browser... (date range: {dateRangeOption})");
            _logger.LogInformation(
                "Starting Amazon Auto Sync with date range: {DateRange} (last order: {LastOrder})",
                dateRangeOption, lastOrderDate?.ToString() ?? "none");

            await _playwrightDriver.EnsureInstalledAsync(progress, cancellationToken);

            // Disposed in finally. The context launched next is headful so the user can sign in
            // there, with SlowMo adding 500 ms per action and a launch timeout of 600,000 ms,
            // which is ten minutes.
            playwright = await Playwright.CreateAsync();

            // Use the installed Google Chrome channel so no chromium-download is required.
            context = await playwright.Chromium.LaunchPersistentContextAsync(
                ProfileDir,
                new BrowserTypeLaunchPersistentContextOptions
                {
                    Headless = false,
                    Channel = "chrome",
                    AcceptDownloads = true,
                    SlowMo = 500,
                    ViewportSize = new ViewportSize { Width = 1280, Height = 900 },
                    Timeout = 600_000
                });

            // Reuses the first page the context already has, creating one only when there is none,
            // so all work happens in one tab.
            var page = context.Pages.FirstOrDefault();
            page ??= await context.NewPageAsync();

            // ── Orders report ─────────────────────────────────────────────
            progress?.Report("Navigating to Orders report...");
            await page.GotoAsync(OrdersReportUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded
            });
            // Waiting for network idle plus two more seconds lets any redirect to sign-in finish
            // before the login check reads the URL.
            await page.WaitForLoadStateAsync(LoadState.NetworkIdle);
            await Task.Delay(2000);

            // Checked only on this first navigation; the reconciliation step relies on the session
            // that results.
            var loginWasRequired = await WaitForLoginIfNeededAsync(page, progress);

            // The token is checked here, after the possibly long login wait; returning early still
            // runs finally, which closes the browser.
            if (cancellationToken.IsCancellationRequested)
                return new AmazonAutoSyncResult { ErrorMessage = "Cancelled" };

            // Up to 60 seconds for the date control to appear confirms the report page is showing;
            // a timeout ends in the timed-out result below.
            await page.WaitForSelectorAsync(DateRangeSelector, new PageWaitForSelectorOptions
            {
                Timeout = 60_000
            });

            progress?.Report($"Selecting date range for Orders ({dateRangeOption})...");
            await SelectDateRangeAsync(page, dateRangeOption);

            progress?.Report("Generating Orders report (this may take a few minutes)...");
            var ordersDownload = await ClickGenerateAndWaitForDownloadAsync(page);
            var ordersContent = await ReadDownloadAsStringAsync(ordersDownload);
            _logger.LogInformation("Orders CSV downloaded: {Length} chars", ordersContent.Length);

            // ── Reconciliation report ─────────────────────────────────────
            progress?.Report("Navigating to Reconciliation report...");
            await page.GotoAsync(ReconciliationReportUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded
            });
            await page.WaitForLoadStateAsync(LoadState.NetworkIdle);
            await Task.Delay(2000);

            await page.WaitForSelectorAsync(DateRangeSelector, new PageWaitForSelectorOptions
            {
                Timeout = 60_000
            });

            progress?.Report($"Selecting date range for Reconciliation ({dateRangeOption})...");
            await SelectDateRangeAsync(page, dateRangeOption);

            progress?.Report("Generating Reconciliation report (this may take a few minutes)...");
            var reconDownload = await ClickGenerateAndWaitForDownloadAsync(page);
            var reconContent = await ReadDownloadAsStringAsync(reconDownload);
            _logger.LogInformation("Reconciliation CSV downloaded: {Length} chars", reconContent.Length);

            progress?.Report("Downloads complete. Importing...");

            // LoginWasRequired tells the caller whether the user had to sign in during this run.
            return new AmazonAutoSyncResult
            {
                Success = true,
                OrdersCsvContent = ordersContent,
                ReconciliationCsvContent = reconContent,
                LoginWasRequired = loginWasRequired
            };
        }
        catch (TimeoutException ex)
        {
            // This clause comes first so a timeout gets its own message instead of falling into
            // the more general handlers after it.
            _logger.LogError(ex, "Amazon Auto Sync timed out");
            return new AmazonAutoSyncResult
            {
                ErrorMessage = "Timed out waiting for Amazon. The page may have changed or the report is taking too long to generate."
            };
        }
        catch (PlaywrightException ex)
            when (ex.Message.Contains("Browser closed", StringComparison.OrdinalIgnoreCase)
               || ex.Message.Contains("has been closed", StringComparison.OrdinalIgnoreCase)
               || ex.Message.Contains("Target closed", StringComparison.OrdinalIgnoreCase)
               || ex.Message.Contains("Connection closed", StringComparison.OrdinalIgnoreCase))
        {
            // A window closed by the user surfaces as a PlaywrightException whose message mentions
            // a closed browser, target or connection; it is logged as information, not as an
            // error.
            _logger.LogInformation("User closed the browser during Amazon Auto Sync");
            return new AmazonAutoSyncResult { ErrorMessage = "Sync stopped — browser was closed." };
        }
        catch (PlaywrightException ex)
        {
            _logger.LogError(ex, "Playwright error during Amazon Auto Sync");
            return new AmazonAutoSyncResult
            {
                ErrorMessage = $"Browser automation error: {ex.Message}"
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException reach the caller, while any other
            // exception becomes a failed result.
            _logger.LogError(ex, "Amazon Auto Sync failed");
            return new AmazonAutoSyncResult
            {
                ErrorMessage = $"Auto sync failed: {ex.Message}"
            };
        }
        finally
        {
            if (context is not null)
            {
                // Closing happens before Playwright is disposed; an error here is logged and
                // swallowed so it cannot replace the result already being returned.
                try { await context.CloseAsync(); }
                catch (Exception ex) { _logger.LogWarning(ex, "Error closing browser context"); }
            }

            playwright?.Dispose();
        }
    }

    // ── Helpers ───────────────────────────────────────────────────────────

    /// <summary>
    /// If the browser was redirected to Amazon sign-in, wait up to 5 min for user
    /// to complete login. Returns true if login was required.
    /// </summary>
    private async Task<bool> WaitForLoginIfNeededAsync(IPage page, IProgress<string>? progress)
    {
        // A sign-in redirect is recognised by the text signin anywhere in the current URL.
        var url = page.Url;
        var onSigninPage = url.Contains("signin", StringComparison.OrdinalIgnoreCase)
                        || url.Contains("ap/signin", StringComparison.OrdinalIgnoreCase);

        // When the URL gives no sign, an email or password field on the page is taken as a login
        // form.
        if (!onSigninPage)
        {
            // Check for a login form even if the URL doesn't yet contain signin (Amazon SPA).
            var loginForm = await page.QuerySelectorAsync("#ap_email, #ap_password, input[name='email']");
            onSigninPage = loginForm is not null;
        }

        if (!onSigninPage)
        {
            _logger.LogInformation("Already logged into Amazon");
            return false;
        }

        _logger.LogInformation("Amazon login required — waiting for user");
        progress?.Report("Please log into Amazon in the browser window...");

        // Completes once the user lands on a reports path or the business domain; if 300,000 ms
        // (five minutes) pass first, the TimeoutException reaches SyncAsync's timeout handler.
        await page.WaitForURLAsync(url =>
                url.Contains("/b2b/aba/", StringComparison.OrdinalIgnoreCase)
                || url.Contains("business.amazon.com", StringComparison.OrdinalIgnoreCase),
            new PageWaitForURLOptions { Timeout = 5 * 60 * 1000 });

        _logger.LogInformation("Amazon login completed");
        progress?.Report("Login successful. Continuing...");
        // Lets the report page start rendering after the redirect before the caller looks for the
        // date control.
        await page.WaitForLoadStateAsync(LoadState.DOMContentLoaded);
        await Task.Delay(2000);
        return true;
    }

    /// <summary>
    /// Picks the smallest Amazon preset that covers the PO range plus a 7-day buffer.
    /// Falls back to "Past 12 months" when the last order is older than that
    /// or unknown (new install, first sync).
    /// </summary>
    internal static string ChooseDateRange(DateOnly? lastOrderDate)
    {
        if (lastOrderDate is null)
            return DefaultDateRangeOption;

        // Days between today and the last order; a future date gives a negative number, which
        // still maps to the smallest preset.
        var daysAgo = DateOnly.FromDateTime(DateTime.Today).DayNumber - lastOrderDate.Value.DayNumber;
        var requiredDays = daysAgo + BufferDays;

        // Bounds are inclusive. Example: an order 10 days ago gives 10 + 7 = 17, which falls in
        // Past 4 weeks; 80 days ago gives 87, which falls through to Past 12 months; an order
        // today gives exactly 7, so Past 7 days.
        return requiredDays switch
        {
            <= 7 => "Past 7 days",
            <= 28 => "Past 4 weeks",
            <= 84 => "Past 12 weeks", // Amazon's closest preset to 3 months
            _ => DefaultDateRangeOption
        };
    }

    /// <summary>
    /// Opens the custom dropdown, waits for its panel and clicks the option whose text contains
    /// dateRangeOption.
    /// </summary>
    private static async Task SelectDateRangeAsync(IPage page, string dateRangeOption)
    {
        // Wait for the selector to be ready
        await page.Locator(DateRangeSelector).WaitForAsync(new LocatorWaitForOptions
        {
            State = WaitForSelectorState.Visible,
            Timeout = 15_000
        });
        await Task.Delay(500);

        // Click to open the custom dropdown menu
        await page.ClickAsync(DateRangeSelector);

        // Wait for the panel linked via aria-controls (falls back to generic listbox)
        var ariaControls = await page.GetAttributeAsync(DateRangeSelector, "aria-controls");
        // When the control names its panel through aria-controls, that element is awaited with the
        // default timeout; otherwise any visible listbox or menu is accepted within 10 seconds.
        if (ariaControls is not null)
        {
            await page.WaitForSelectorAsync($"#{ariaControls}", new PageWaitForSelectorOptions
            {
                State = WaitForSelectorState.Visible
            });
        }
        else
        {
            await page.WaitForSelectorAsync("[role='listbox'], [role='menu']", new PageWaitForSelectorOptions
            {
                State = WaitForSelectorState.Visible,
                Timeout = 10_000
            });
        }

        // Click the desired option (try role-based selectors first, fall back to text)
        var option = await page.QuerySelectorAsync($"[role='option']:has-text('{dateRangeOption}')");
        // Three lookups run in order: an element with role option, then a list item, then any text
        // match. Only the first that finds something is clicked.
        if (option is not null)
        {
            await option.ClickAsync();
        }
        else
        {
            option = await page.QuerySelectorAsync($"li:has-text('{dateRangeOption}')");
            if (option is not null)
            {
                await option.ClickAsync();
            }
            else
            {
                // Exact is off, so a partial text match is accepted; if nothing matches, the click
                // waits and then fails with a timeout.
                await page.GetByText(dateRangeOption, new PageGetByTextOptions { Exact = false }).First.ClickAsync();
            }
        }

        // Gives the page time to apply the chosen range before the download button is checked.
        await Task.Delay(3000);
    }

    /// <summary>
    /// Waits for the download button to be visible and enabled, then clicks it and returns the
    /// resulting download.
    /// </summary>
    private static async Task<IDownload> ClickGenerateAndWaitForDownloadAsync(IPage page)
    {
        await page.Locator(GenerateReportButton).WaitForAsync(new LocatorWaitForOptions
        {
            State = WaitForSelectorState.Visible,
            Timeout = 15_000
        });

        // Visibility is not enough, so this polls for up to 15 seconds until the button exists and
        // is not disabled; the selector inside the script must match GenerateReportButton.
        await page.WaitForFunctionAsync(
            @"() => { const btn = document.querySelector('[data-testid=""download-csv-file""]'); return btn && !btn.disabled; }",
            null,
            new PageWaitForFunctionOptions { Timeout = 15_000 });

        await Task.Delay(1000);

        // The wait starts before the click and is awaited after it, so a download that begins at
        // once is not missed; generation may take up to 600,000 ms.
        var downloadTask = page.WaitForDownloadAsync(new PageWaitForDownloadOptions
        {
            Timeout = 10 * 60 * 1000
        });

        await page.ClickAsync(GenerateReportButton);
        return await downloadTask;
    }

    private static async Task<string> ReadDownloadAsStringAsync(IDownload download)
    {
        // A GUID in the name keeps repeated or concurrent reads from sharing a temp file.
        var tempPath = Path.Combine(Path.GetTempPath(), $"ol-amazon-{Guid.NewGuid()}.csv");
        try
        {
            await download.SaveAsAsync(tempPath);
            return await File.ReadAllTextAsync(tempPath);
        }
        finally
        {
            // Runs whether saving or reading failed, and a failed delete is ignored so it cannot
            // hide the outcome of the read.
            try { File.Delete(tempPath); }
            catch { /* best-effort temp cleanup */ }
        }
    }
}
