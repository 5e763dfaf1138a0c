/*
 * Drives a visible browser with a persistent profile to sign in to a bank portal, reach its
 * statements page and capture one downloaded statement as bytes. Both public entry points go
 * through LaunchAndLoginCoreAsync. That method launches the browser, reuses a saved session, types
 * the credentials or waits for the user. FetchStatementAsync then finds navigation links and
 * downloadable items, optionally filters them by month and year, picks one, clicks it and reads
 * the resulting download. Each discovery step first asks the page analyzer for CSS selectors from
 * trimmed HTML, then falls back to fixed selector lists and text heuristics; when automation
 * stalls, the code waits for the user to act in the window. The Playwright instance and browser
 * context belong to whichever public method obtained them and are closed in its finally block,
 * except after a successful LaunchAndLoginAsync.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Playwright;
using RenlaRa.Application.Statements.Services;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Automates browsing to a user's bank portal, logging in, and downloading a PDF statement
/// using Playwright browser automation. Handles various download types:
/// HTTP downloads, blob URLs, browser-rendered PDFs, and postMessage-triggered downloads.
/// </summary>
public sealed class StatementFetchService : IStatementFetchService
{
    /// <summary>
    /// Lives under the roaming application-data folder and is passed to
    /// LaunchPersistentContextAsync, so cookies survive between runs and IsLoggedInAsync can find
    /// the user still signed in. The same directory is used for every bank URL.
    /// </summary>
    private static readonly string ProfileDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "RenlaRa", "statement-fetch-profile");

    /// <summary>
    /// Tried in order, and FindVisibleElementAsync returns the first visible match, so exact ids
    /// come before broad patterns such as input[type='email']. The trailing " i" in the aria-label
    /// selectors is the CSS flag for case-insensitive attribute matching.
    /// </summary>
    private static readonly string[] UsernameSelectors =
    [
        "#userId-text-input-field",
        "#username", "#user_id", "#loginId", "#signinId",
        "input[name='userId']", "input[name='username']", "input[name='user_id']",
        "input[name='login']", "input[name='logonId']",
        "input[type='text'][aria-label*='user' i]",
        "input[type='text'][aria-label*='ID' i]",
        "input[type='email']",
        "input[data-validate='userId']",
    ];

    /// <summary>
    /// Used three ways: to detect that a login form has rendered, to fill the password, and in
    /// IsLoggedInAsync, where any visible match means the user is not signed in.
    /// </summary>
    private static readonly string[] PasswordSelectors =
    [
        "#password-text-input-field",
        "input[name='password']", "input[name='passwd']",
        "input[type='password']",
    ];

    /// <summary>
    /// Searched only in the main frame, and only when the page analyzer gave no usable submit
    /// selector. Playwright's :has-text pseudo-class matches the given text anywhere inside the
    /// button.
    /// </summary>
    private static readonly string[] SubmitSelectors =
    [
        "#signin-button", "#signInButton", "#loginButton", "#submitButton",
        "button[type='submit']", "input[type='submit']",
        "button:has-text('Sign in')", "button:has-text('Log in')",
        "button:has-text('Log In')", "button:has-text('Sign In')",
        "button:has-text('Submit')",
    ];

    /// <summary>
    /// Matched as lowercase substrings, both against element text and href when finding links and
    /// against the page URL while waiting for the user to reach the statements page.
    /// </summary>
    private static readonly string[] StatementKeywords =
    [
        "statement", "document", "paperless", "e-statement", "estatement",
    ];

    /// <summary>
    /// Indexed by month minus one and compared against lowercased text, so the entries must stay
    /// lowercase and in calendar order.
    /// </summary>
    private static readonly string[] MonthNames =
    [
        "january", "february", "march", "april", "may", "june",
        "july", "august", "september", "october", "november", "december"
    ];

    /// <summary>
    /// Parallel to MonthNames with the same index; "may" appears in both lists, which does not
    /// change any result.
    /// </summary>
    private static readonly string[] MonthAbbreviations =
    [
        "jan", "feb", "mar", "apr", "may", "jun",
        "jul", "aug", "sep", "oct", "nov", "dec"
    ];

    /// <summary>
    /// Every discovery step checks IsAvailable first; when it is false, only the selector lists and
    /// text heuristics run.
    /// </summary>
    private readonly IGeminiPageAnalyzer _pageAnalyzer;
    private readonly ILogger<StatementFetchService> _logger;
    /// <summary>
    /// EnsureInstalledAsync is awaited before every browser launch so that Playwright has a driver
    /// to start.
    /// </summary>
    private readonly IPlaywrightDriverService _playwrightDriver;

    public StatementFetchService(
        IGeminiPageAnalyzer pageAnalyzer,
        ILogger<StatementFetchService> logger,
        IPlaywrightDriverService playwrightDriver)
    {
        _pageAnalyzer = pageAnalyzer;
        _logger = logger;
        _playwrightDriver = playwrightDriver;
    }

    /// <summary>
    /// Returns a result with Success and the file bytes, with ErrorMessage set, or with
    /// UserCancelled set when the window was closed. OperationCanceledException is not caught here:
    /// it propagates to the caller after the finally block has closed the browser.
    /// </summary>
    public async Task<StatementFetchResult> FetchStatementAsync(
        string bankUrl,
        string username,
        string password,
        DateOnly? targetStatementDate = null,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Declared outside the try so that finally can release whatever LaunchAndLoginCoreAsync
        // handed back. If the core method throws, it has already cleaned up after itself and both
        // variables stay null.
        IPlaywright? playwright = null;
        IBrowserContext? context = null;

        try
        {
            var loginResult = await LaunchAndLoginCoreAsync(
                bankUrl, username, password, progress, cancellationToken);

            playwright = loginResult.Playwright;
            context = loginResult.Context;
            var page = loginResult.Page;

            // An unconfirmed login does not stop the fetch, because the later steps have their own
            // fallbacks that wait for the user.
            if (!loginResult.LoggedIn)
            {
                _logger.LogWarning("Could not confirm login — continuing anyway");
            }

            _logger.LogInformation("Post-login URL: {Url}", page.Url);

            // Step 2: Navigate to statements page
            progress?.Report("Looking for statements page...");
            // A fixed pause lets the post-login page render before links are scanned; the token
            // lets cancellation cut it short.
            await Task.Delay(2000, cancellationToken);

            // Holds either the links resolved from the analyzer's selectors or those found by
            // keyword matching; an empty list switches to waiting for the user.
            var statementLinks = await FindStatementLinksAsync(page);

            if (statementLinks.Count > 0)
            {
                _logger.LogInformation("Found {Count} statement navigation link(s)", statementLinks.Count);
            }
            else
            {
                _logger.LogWarning("No statement navigation links found");
                progress?.Report("Could not find statements link. Please navigate to statements page...");
                // Returns as soon as the URL contains a statement keyword, or silently after 150
                // polls of 2 s (5 minutes). Either way the fetch continues with whatever page is
                // showing.
                await PollForStatementsPageAsync(page, progress, cancellationToken);
            }

            if (statementLinks.Count > 0)
            {
                // Prefers a link whose text contains "statements", then one containing
                // "statement", then the first link. For example, with "Paperless settings" and
                // "Statements & documents" the second is clicked, even though the first came
                // first.
                var navLink = statementLinks.FirstOrDefault(c =>
                    c.Text.Contains("statements", StringComparison.OrdinalIgnoreCase)) ?? statementLinks.FirstOrDefault(c =>
                        c.Text.Contains("statement", StringComparison.OrdinalIgnoreCase)) ?? statementLinks[0];

                _logger.LogInformation("Clicking statement nav link: \"{Text}\"", Truncate(navLink.Text, 80));
                progress?.Report($"Navigating to: {Truncate(navLink.Text, 60)}");

                try
                {
                    // Absolute http or https hrefs are loaded directly. Relative paths, "#"
                    // anchors and "javascript:" links fall through to a real click, so
                    // script-driven menus still run.
                    if (!string.IsNullOrEmpty(navLink.Href) && navLink.Href.StartsWith("http"))
                    {
                        await page.GotoAsync(navLink.Href, new PageGotoOptions
                        {
                            WaitUntil = WaitUntilState.DOMContentLoaded,
                            Timeout = 30000
                        });
                    }
                    else if (navLink.ElementHandle != null)
                    {
                        // After the click, the code waits up to 30 s for DOMContentLoaded on the
                        // current page; a click that only changes client-side content may settle
                        // at once.
                        await navLink.ElementHandle.ClickAsync();
                        await page.WaitForLoadStateAsync(LoadState.DOMContentLoaded,
                            new PageWaitForLoadStateOptions { Timeout = 30000 });
                    }
                }
                catch (TimeoutException)
                {
                    // A slow statements page is not fatal. Without this catch, the outer
                    // TimeoutException handler would end the whole fetch with an error.
                    _logger.LogDebug("Statement page navigation timed out — continuing");
                }
            }

            // Wait for the statement page to render
            await Task.Delay(3000, cancellationToken);
            // Logged after the 3 s render pause, so it reflects any redirect that followed the
            // click.
            _logger.LogInformation("Statements page URL: {Url}", page.Url);

            // Step 3: Find downloadable statements
            progress?.Report("Looking for downloadable statements...");
            await Task.Delay(2000, cancellationToken);

            // Returns the candidates from the first strategy that yields any: analyzer selectors,
            // known id patterns, dated table rows, then a generic scan of clickable elements.
            var downloadableLinks = await FindDownloadableStatementsAsync(page);

            if (downloadableLinks.Count > 0)
            {
                _logger.LogInformation("Found {Count} downloadable statement(s)", downloadableLinks.Count);
            }
            else
            {
                _logger.LogWarning("No downloadable statements found");
                progress?.Report("No downloadable statements found. Please click a statement to download...");

                // Hands control to the user for up to 300000 ms (5 minutes), taking any download
                // from this page. The target-date filter is not applied on this path, and a
                // timeout reaches the outer catch as a timed-out result.
                var downloadTask = page.WaitForDownloadAsync(new PageWaitForDownloadOptions { Timeout = 300000 });
                var userDownload = await downloadTask;
                var (userFileBytes, userFileName) = await ReadDownloadAsBytesAsync(userDownload);
                progress?.Report("Statement downloaded!");

                return new StatementFetchResult
                {
                    Success = true,
                    FileContent = userFileBytes,
                    FileName = userFileName,
                    ContentType = GetContentType(userFileName)
                };
            }

            // Step 4: Filter by targetStatementDate if specified
            var pool = downloadableLinks;
            // With no target date, every candidate stays in the pool. With one, only candidates
            // mentioning both its month and its year remain.
            if (targetStatementDate.HasValue)
            {
                int m = targetStatementDate.Value.Month;
                int y = targetStatementDate.Value.Year;

                // Worked example: a target of February 2026 gives m = 2, so the name is
                // "february", the abbreviation "feb", the numeric form "02/", the full year "2026"
                // and the short year "26".
                var targetMonthName  = MonthNames[m - 1];
                var targetMonthAbbr  = MonthAbbreviations[m - 1];
                var targetYearFull   = y.ToString();
                // The "D2" format keeps a leading zero, so 2026 gives "26" and 2005 gives "05".
                var targetYearShort  = (y % 100).ToString("D2");
                var targetMonthNum   = $"{m:D2}/"; // matches "02/2026" style labels

                var filtered = downloadableLinks.Where(c =>
                {
                    // Joins text, href and aria-label so that a date in any of them counts. Month
                    // and year are tested independently as plain substrings with no word
                    // boundaries.
                    var lower = $"{c.Text} {c.Href} {c.AriaLabel}".ToLowerInvariant();
                    bool hasMonth = lower.Contains(targetMonthName)
                                 || lower.Contains(targetMonthAbbr)
                                 || lower.Contains(targetMonthNum);
                    bool hasYear  = lower.Contains(targetYearFull)
                                 || lower.Contains(targetYearShort);
                    return hasMonth && hasYear;
                }).ToList();

                // When nothing matches, the method returns an error instead of downloading a
                // different month, so a caller never receives the wrong period.
                if (filtered.Count > 0)
                {
                    _logger.LogInformation(
                        "Found {Count} match(es) for target date {Date}",
                        filtered.Count, targetStatementDate);
                    pool = filtered;
                }
                else
                {
                    // The current culture is used only for the message shown to the user; the
                    // matching above always uses the English lowercase lists.
                    var monthName = System.Globalization.CultureInfo.CurrentCulture
                        .DateTimeFormat.GetMonthName(m);
                    _logger.LogInformation(
                        "Target statement {Month} {Year} not found among {Count} available statement(s)",
                        monthName, y, downloadableLinks.Count);
                    progress?.Report($"{monthName} {y} statement is not available yet.");

                    // Only ErrorMessage is set; no file content is attached.
                    return new StatementFetchResult
                    {
                        ErrorMessage = $"The {monthName} {y} statement is not available yet. " +
                            $"Found {downloadableLinks.Count} statement(s), but none match the target period."
                    };
                }
            }

            // Step 5: Click a statement/PDF link and handle the download
            progress?.Report("Downloading statement...");
            // The pool is non-empty here, because the empty case returned earlier and the date
            // filter only replaces the pool with a non-empty list. The null-handle check still
            // guards a candidate built without an element.
            var bestCandidate = await SelectBestDownloadCandidateAsync(pool);
            if (bestCandidate?.ElementHandle == null)
            {
                return new StatementFetchResult
                {
                    ErrorMessage = "No downloadable statement found on the page."
                };
            }

            // The text logged is the row or label text built during discovery, not necessarily the
            // visible caption of the clicked element.
            _logger.LogInformation("Clicking download link: \"{Text}\"", Truncate(bestCandidate.Text, 80));

            // Set up the download listener BEFORE clicking
            var candidateDownloadTask = page.WaitForDownloadAsync(
                new PageWaitForDownloadOptions { Timeout = 30000 });

            // The download listener was armed just above with a 30 s window. If no download event
            // fires in that time, the TimeoutException below moves on to the new-tab and manual
            // paths.
            await bestCandidate.ElementHandle.ClickAsync();

            // Wait briefly for a download to start
            IDownload? download = null;
            try
            {
                // Completes with the download object as soon as the browser reports a download
                // started by the click.
                download = await candidateDownloadTask;
            }
            catch (TimeoutException)
            {
                // A download that does not start is handled here, so this timeout never reaches
                // the outer handler.
                _logger.LogWarning("Click did not trigger a download — checking for new tabs");

                // Some banks open downloaded files in new browser tabs
                if (context.Pages.Count > 1)
                {
                    // Takes the most recently listed page as the new tab, and acts on it only when
                    // its URL contains ".pdf".
                    var newPage = context.Pages[^1];
                    _logger.LogInformation("New tab opened: {Url}", newPage.Url);

                    if (newPage.Url.Contains(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        progress?.Report("PDF opened in new tab — downloading...");
                        // Gives the new tab its own 30 s download window; a PDF that stays shown
                        // inline leaves download null.
                        var newTabDownload = newPage.WaitForDownloadAsync(
                            new PageWaitForDownloadOptions { Timeout = 30000 });

                        try
                        {
                            download = await newTabDownload;
                        }
                        catch (TimeoutException)
                        {
                            // Still no download — the PDF might be rendered inline
                        }
                    }
                }

                // If still no download, fall back to waiting for the next manual download
                if (download == null)
                {
                    // Waits on the original page for up to 300 s for a download the user starts. A
                    // timeout propagates to the outer TimeoutException handler.
                    progress?.Report("Download not triggered. Please click a statement to download...");
                    var fallbackTask = page.WaitForDownloadAsync(
                        new PageWaitForDownloadOptions { Timeout = 300000 });
                    download = await fallbackTask;
                }
            }

            // download is non-null here, because every path above either assigned it or threw.
            var (fileBytes, fileName) = await ReadDownloadAsBytesAsync(download);
            _logger.LogInformation("Downloaded: '{FileName}' ({Length} bytes)", fileName, fileBytes.Length);
            progress?.Report("Statement downloaded!");

            return new StatementFetchResult
            {
                Success = true,
                FileContent = fileBytes,
                FileName = fileName,
                ContentType = GetContentType(fileName)
            };
        }
        catch (TimeoutException ex)
        {
            // Catches any wait that ran out without a local handler, such as the five-minute
            // manual download waits.
            _logger.LogWarning(ex, "Statement fetch timed out");
            return new StatementFetchResult
            {
                ErrorMessage = "Timed out waiting for statement download. Please try again."
            };
        }
        catch (PlaywrightException ex) when (IsBrowserClosedError(ex))
        {
            // Closing the window makes Playwright throw with a "closed" message. Mapping that to
            // UserCancelled lets the caller tell it apart from a real failure.
            _logger.LogInformation("User closed the browser during statement fetch");
            return new StatementFetchResult { UserCancelled = true };
        }
        catch (PlaywrightException ex)
        {
            // Any other Playwright failure becomes an error result carrying the library's message.
            _logger.LogError(ex, "Playwright error during statement fetch");
            return new StatementFetchResult
            {
                ErrorMessage = $"Browser automation error: {ex.Message}"
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets cancellation escape to the caller, while every other failure becomes
            // an error result.
            _logger.LogError(ex, "Statement fetch failed");
            return new StatementFetchResult
            {
                ErrorMessage = $"Statement fetch failed: {ex.Message}"
            };
        }
        finally
        {
            // Runs on every exit, including cancellation. Closing the persistent context closes
            // the browser window, and null values are skipped.
            await SafeCloseContextAsync(context);
            playwright?.Dispose();
        }
    }

    /// <summary>
    /// Opens the bank page, logs in, and leaves the browser open with the user browsing.
    /// </summary>
    public async Task<StatementFetchResult> LaunchAndLoginAsync(
        string bankUrl,
        string username,
        string password,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Ownership hinges on keepBrowserOpen, which is set only after the core login returns
        // without throwing.
        IPlaywright? playwright = null;
        IBrowserContext? context = null;
        bool keepBrowserOpen = false;

        try
        {
            // LoggedIn is not inspected here, so Success is returned even when the login polling
            // ran out; the window stays open either way.
            var loginResult = await LaunchAndLoginCoreAsync(
                bankUrl, username, password, progress, cancellationToken);

            playwright = loginResult.Playwright;
            context = loginResult.Context;
            // NOTE: We intentionally do NOT close context or dispose playwright.
            // The browser stays open for the user to browse freely.
            keepBrowserOpen = true;

            progress?.Report("Logged in! Browser is open for you to browse.");
            _logger.LogInformation("Launch-and-login complete — browser left open for user");
            // No file is attached; Success here means only that a browser was launched and the
            // login step finished.
            return new StatementFetchResult { Success = true };
        }
        catch (PlaywrightException ex) when (IsBrowserClosedError(ex))
        {
            // Same mapping as in FetchStatementAsync: a closed window is reported as a
            // cancellation rather than an error.
            _logger.LogInformation("User closed the browser during launch-and-login");
            return new StatementFetchResult { UserCancelled = true };
        }
        catch (PlaywrightException ex)
        {
            _logger.LogError(ex, "Playwright error during launch-and-login");
            return new StatementFetchResult
            {
                ErrorMessage = $"Browser automation error: {ex.Message}"
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Launch-and-login failed");
            return new StatementFetchResult
            {
                ErrorMessage = $"Launch-and-login failed: {ex.Message}"
            };
        }
        finally
        {
            // Only close on failure — on success, browser stays open for the user
            if (!keepBrowserOpen)
            {
                // Runs on failure or cancellation. After success, both objects are left running
                // and nothing in this class closes them later.
                await SafeCloseContextAsync(context);
                playwright?.Dispose();
            }
        }
    }

    /// <summary>
    /// Shared login logic used by both FetchStatementAsync and LaunchAndLoginAsync.
    /// Returns the playwright, context, page and whether login succeeded.
    /// </summary>
    private record LaunchLoginResult(
        IPlaywright Playwright,
        IBrowserContext Context,
        IPage Page,
        bool LoggedIn);

    /// <summary>
    /// Hands the Playwright instance, context and page to the caller, who then owns them. On any
    /// exception after Playwright starts, this method closes the context, disposes Playwright and
    /// rethrows, so callers never receive a half-built result.
    /// </summary>
    private async Task<LaunchLoginResult> LaunchAndLoginCoreAsync(
        string bankUrl,
        string username,
        string password,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        var normalizedUrl = NormalizeUrl(bankUrl);
        // Both values must be non-empty. If either is missing, auto-login is skipped and the
        // method only waits for the user.
        var hasCredentials = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);

        progress?.Report("Launching browser...");
        _logger.LogInformation(
            "Browser launch starting — URL: {Url}, hasCredentials: {HasCreds}, AI available: {AiAvailable}",
            normalizedUrl, hasCredentials, _pageAnalyzer.IsAvailable);

        // Checked before the driver install, which may download files and take time.
        cancellationToken.ThrowIfCancellationRequested();

        // Ensure the Chromium driver is installed before Playwright launches.
        await _playwrightDriver.EnsureInstalledAsync(progress, cancellationToken);

        // Step 1: Launch browser with persistent profile
        var playwright = await Playwright.CreateAsync();
        // Declared before the try so the catch can close a context that was created before a later
        // step failed.
        IBrowserContext? context = null;

        try
        {
        // Creates the profile folder on first use and does nothing if it already exists.
        Directory.CreateDirectory(ProfileDir);

        // Headless is false so the user can see and take over the window. SlowMo adds 300 ms to
        // each browser operation, and the 600000 ms timeout gives the launch up to 10 minutes.
        // Channel selects an installed browser build instead of Playwright's bundled one.
        context = await playwright.Chromium.LaunchPersistentContextAsync(
            ProfileDir,
            new BrowserTypeLaunchPersistentContextOptions
            {
                Channel = "chrome",
                Headless = false,
                AcceptDownloads = true,
                SlowMo = 300,
                ViewportSize = new ViewportSize { Width = 1280, Height = 900 },
                Timeout = 600000,
            });

        // A persistent context normally opens with one tab already present; reusing it avoids a
        // stray blank tab.
        var page = context.Pages.Count > 0
            ? context.Pages[0]
            : await context.NewPageAsync();

        // Gives operations that pass no timeout of their own, such as ClickAsync, up to 60 s.
        page.SetDefaultTimeout(60000);

        _logger.LogInformation("Browser launched");

        // Navigate to bank URL
        progress?.Report("Navigating to bank portal...");

        try
        {
            // Waits only for DOMContentLoaded, for up to 30 s. A timeout is swallowed because the
            // partly loaded page can still be inspected.
            await page.GotoAsync(normalizedUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded,
                Timeout = 30000
            });
        }
        catch (TimeoutException)
        {
            _logger.LogDebug("Navigation timed out (DOMContentLoaded) — continuing");
        }

        // TitleAsync is awaited inline, so the log line waits for the title to be read.
        _logger.LogInformation("Navigated to {Url}, title: {Title}", page.Url, await page.TitleAsync());

        // Step 2: Check if already logged in, then AI auto-login, then fallback to user
        bool loggedIn = false;

        // Checks in order: a session restored from the profile, then auto-login when credentials
        // exist, then manual login. Auto-login that fails still falls back to polling, so the user
        // can finish by hand.
        if (await IsLoggedInAsync(page))
        {
            _logger.LogInformation("Already logged in (session cookies valid)");
            progress?.Report("Already logged in!");
            loggedIn = true;
        }
        else if (hasCredentials)
        {
            progress?.Report("Attempting auto-login...");
            loggedIn = await AttemptAutoLoginAsync(page, username, password, progress, cancellationToken);

            if (loggedIn)
            {
                _logger.LogInformation("Auto-login successful");
                progress?.Report("Login successful!");
            }
            else
            {
                _logger.LogWarning("Auto-login did not complete — may need manual intervention");
                progress?.Report("Auto-login did not complete. Please finish logging in...");
                // Gives the user up to five more minutes after the auto-login attempt has given
                // up.
                loggedIn = await PollForLoginAsync(page, progress, cancellationToken);
            }
        }
        else
        {
            progress?.Report("Please log in to your bank portal...");
            loggedIn = await PollForLoginAsync(page, progress, cancellationToken);
        }

        // loggedIn can be false here; FetchStatementAsync logs a warning and continues, and
        // LaunchAndLoginAsync ignores it.
        return new LaunchLoginResult(playwright, context, page, loggedIn);
        }
        catch
        {
            // context is null when the launch itself failed. Disposing Playwright stops its
            // driver, and the bare throw keeps the original stack trace.
            await SafeCloseContextAsync(context);
            playwright.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Gets a trimmed version of the page HTML suitable for AI analysis.
    /// Removes scripts, styles, SVGs, and other noise to stay within token limits.
    /// </summary>
    private async Task<string?> GetTrimmedHtmlAsync(IPage page, int maxLength = 15000)
    {
        // The script works on a clone of the document, so the live page the user sees is not
        // altered. It removes non-content tags and elements hidden by an inline style or the
        // hidden attribute.
        try
        {
            // Get the full HTML
            var html = await page.EvaluateAsync<string>(@"() => {
                const clone = document.documentElement.cloneNode(true);
                clone.querySelectorAll('script, style, svg, img, link, meta, noscript, iframe').forEach(el => el.remove());
                clone.querySelectorAll('[style*=""display:none""], [style*=""display: none""], [hidden]').forEach(el => el.remove());
                return clone.outerHTML;
            }");

            // A hard character cut: a 40000-character page keeps its first 15000 characters, even
            // if that splits a tag.
            if (html != null && html.Length > maxLength)
                html = html[..maxLength];

            return html;
        }
        catch (Exception ex)
        {
            // Any failure yields null, and every caller then skips the analyzer and uses its
            // fallback.
            _logger.LogDebug(ex, "Could not get trimmed page HTML");
            return null;
        }
    }

    /// <summary>
    /// Searches the main frame AND all sub-frames for a visible element matching any selector.
    /// Returns the element, the frame it was found in, and the selector that matched.
    /// </summary>
    private static async Task<(IElementHandle? Element, IFrame? Frame, string Selector)> FindVisibleElementAsync(
        IPage page, string[] selectors)
    {
        // Try main frame first
        foreach (var selector in selectors)
        {
            // The search covers every selector against the main frame first, then each sub-frame
            // in turn. Exceptions from invalid selectors or detached frames are swallowed, and the
            // next selector is tried.
            try
            {
                var el = await page.QuerySelectorAsync(selector);
                if (el != null && await el.IsVisibleAsync())
                    return (el, page.MainFrame, selector);
            }
            catch { }
        }

        // Try every sub-frame
        foreach (var frame in page.Frames)
        {
            // page.Frames includes the main frame, which was already searched above.
            if (frame == page.MainFrame) continue;
            foreach (var selector in selectors)
            {
                try
                {
                    var el = await frame.QuerySelectorAsync(selector);
                    if (el != null && await el.IsVisibleAsync())
                        return (el, frame, selector);
                }
                catch { }
            }
        }

        // Callers test only Element; the empty selector is used only in log messages.
        return (null, page.MainFrame, "");
    }

    /// <summary>
    /// Finds a visible element by specific selector across frames.
    /// </summary>
    private static async Task<(IElementHandle? Element, IFrame? Frame)> FindVisibleElementBySelectorAsync(
        IPage page, string selector)
    {
        // Used for selectors supplied by the page analyzer, which may be invalid CSS; such
        // exceptions are swallowed so the search simply reports nothing found.
        try
        {
            var el = await page.QuerySelectorAsync(selector);
            if (el != null && await el.IsVisibleAsync())
                return (el, page.MainFrame);
        }
        catch { }

        // Each sub-frame is tried in turn; the first visible match is returned with its frame.
        foreach (var frame in page.Frames)
        {
            if (frame == page.MainFrame) continue;
            try
            {
                var el = await frame.QuerySelectorAsync(selector);
                if (el != null && await el.IsVisibleAsync())
                    return (el, frame);
            }
            catch { }
        }

        return (null, page.MainFrame);
    }

    /// <summary>
    /// Attempts to fill in login credentials and submit the form.
    /// Uses Gemini AI to understand the page structure first, falls back to hardcoded selectors.
    /// </summary>
    private async Task<bool> AttemptAutoLoginAsync(
        IPage page,
        string username,
        string password,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        // Returns true only after the URL leaves the login page, or after a 2FA step is completed.
        // Returns false when a field is missing, an error message appears, or the waits run out,
        // and the caller then polls for a manual login.
        try
        {
            // Wait for login form to appear (especially important for SPAs)
            _logger.LogDebug("Waiting for login form...");
            // Gives a single-page app up to 10 s (10 polls of 1 s) to render a password field,
            // then continues either way.
            for (int wait = 0; wait < 10; wait++)
            {
                var (found, _, _) = await FindVisibleElementAsync(page, PasswordSelectors);
                if (found != null) break;
                await Task.Delay(1000, cancellationToken);
            }

            // --- AI-first: ask Gemini to analyze the page and find login fields ---
            IElementHandle? usernameField = null;
            IElementHandle? passwordField = null;
            IElementHandle? submitButton = null;
            // These selector strings are used only in log messages; the element handles are what
            // get filled.
            string uSelector = "";
            string pSelector = "";
            string sSelector = "";

            if (_pageAnalyzer.IsAvailable)
            {
                _logger.LogInformation("Asking AI to analyze login page...");
                var html = await GetTrimmedHtmlAsync(page);

                if (html != null)
                {
                    // May return null, and each of the three selectors inside may be empty.
                    var aiSelectors = await _pageAnalyzer.FindLoginSelectorsAsync(html, cancellationToken);
                    if (aiSelectors != null)
                    {
                        // Check AI-suggested selectors against main + sub-frames
                        if (!string.IsNullOrEmpty(aiSelectors.UsernameSelector))
                        {
                            var (el, _) = await FindVisibleElementBySelectorAsync(page, aiSelectors.UsernameSelector);
                            // Each field is accepted on its own. A field the analyzer found is
                            // kept even when the others failed, and the fallback below fills only
                            // the fields still null.
                            if (el != null) { usernameField = el; uSelector = aiSelectors.UsernameSelector; }
                        }
                        if (!string.IsNullOrEmpty(aiSelectors.PasswordSelector))
                        {
                            var (el, _) = await FindVisibleElementBySelectorAsync(page, aiSelectors.PasswordSelector);
                            if (el != null) { passwordField = el; pSelector = aiSelectors.PasswordSelector; }
                        }
                        if (!string.IsNullOrEmpty(aiSelectors.SubmitSelector))
                        {
                            var (el, _) = await FindVisibleElementBySelectorAsync(page, aiSelectors.SubmitSelector);
                            if (el != null) { submitButton = el; sSelector = aiSelectors.SubmitSelector; }
                        }

                        // Only logged; whatever is missing is filled in by the fallback below.
                        if (usernameField != null && passwordField != null)
                        {
                            _logger.LogInformation("Using AI-detected login selectors");
                        }
                        else
                        {
                            _logger.LogInformation("Some AI selectors didn't match — falling back to hardcoded");
                        }
                    }
                }
            }

            // --- Fallback: hardcoded selectors (search all frames) ---
            if (usernameField == null)
            {
                // The fixed list is searched across all frames, so login forms inside iframes can
                // be found.
                var (found, _, sel) = await FindVisibleElementAsync(page, UsernameSelectors);
                usernameField = found;
                uSelector = sel;
            }
            if (usernameField == null)
            {
                _logger.LogWarning("Could not find username field (checked {Count} frames)",
                    page.Frames.Count);
                // Without a username field, the method returns false, and the caller waits for the
                // user to sign in manually.
                return false;
            }
            _logger.LogDebug("Found username field: {Selector}", uSelector);

            if (passwordField == null)
            {
                var (found, _, sel) = await FindVisibleElementAsync(page, PasswordSelectors);
                passwordField = found;
                pSelector = sel;
            }
            if (passwordField == null)
            {
                _logger.LogWarning("Could not find password field");
                return false;
            }
            // Both fields are resolved before any typing starts, so a missing password field
            // leaves the page untouched.
            _logger.LogDebug("Found password field: {Selector}", pSelector);

            // Fill username
            _logger.LogDebug("Filling username...");
            // The click focuses the field, the pause lets it settle, and Ctrl+A selects any
            // existing value, such as a remembered user id, so typing replaces it. The text is
            // then typed with a 50 ms delay per key.
            await usernameField.ClickAsync();
            await Task.Delay(300, cancellationToken);
            await page.Keyboard.PressAsync("Control+a");
            await page.Keyboard.TypeAsync(username, new KeyboardTypeOptions { Delay = 50 });

            // Fill password
            _logger.LogDebug("Filling password...");
            // Same sequence as for the username, aimed at the password field.
            await passwordField.ClickAsync();
            await Task.Delay(300, cancellationToken);
            await page.Keyboard.PressAsync("Control+a");
            await page.Keyboard.TypeAsync(password, new KeyboardTypeOptions { Delay = 50 });

            // Find and click submit button
            if (submitButton == null)
            {
                // The fixed list is searched in the main frame only. A match that is present but
                // invisible is reset to null, so it is never clicked.
                foreach (var selector in SubmitSelectors)
                {
                    try
                    {
                        submitButton = await page.QuerySelectorAsync(selector);
                        if (submitButton != null && await submitButton.IsVisibleAsync())
                        {
                            sSelector = selector;
                            break;
                        }
                        // Reached when the match was null or hidden; clearing it lets the next
                        // selector be tried.
                        submitButton = null;
                    }
                    catch { }
                }
            }

            if (submitButton == null)
            {
                _logger.LogInformation("No submit button found — pressing Enter");
                // Pressing Enter in the password field submits its form when no button was found.
                await passwordField.PressAsync("Enter");
            }
            else
            {
                _logger.LogDebug("Clicking submit: {Selector}", sSelector);
                await submitButton.ClickAsync();
            }

            progress?.Report("Waiting for login to complete...");

            // Wait for login to complete
            var loginUrl = page.Url;

            // Polls every 2 s for up to 120 rounds (240 s). Success is a URL that differs from the
            // one read right after submitting and does not look like a login URL.
            for (int wait = 0; wait < 120; wait++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(2000, cancellationToken);

                var currentUrl = page.Url;

                if (currentUrl != loginUrl && !IsLoginUrl(currentUrl))
                {
                    // A URL change can lead to a verification step instead of the account, so that
                    // step is checked before login counts as successful.
                    var has2FA = await Is2FAPageAsync(page);
                    if (has2FA)
                    {
                        _logger.LogInformation("2FA/verification detected");
                        progress?.Report("2FA detected — please complete verification in the browser...");

                        // Gives the user up to 5 minutes (150 polls of 2 s). IsLoggedInAsync is
                        // checked first, so a signed-in page whose URL still matches the 2FA
                        // keywords is accepted.
                        for (int w = 0; w < 150; w++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            await Task.Delay(2000, cancellationToken);

                            if (await IsLoggedInAsync(page))
                            {
                                _logger.LogInformation("2FA complete — logged in");
                                return true;
                            }

                            if (!await Is2FAPageAsync(page) && !IsLoginUrl(page.Url))
                            {
                                _logger.LogInformation("Left 2FA page — assuming logged in");
                                return true;
                            }

                            // Reports every 15 polls, so the first message reads "(30s)".
                            if (w % 15 == 0 && w > 0)
                            {
                                progress?.Report($"Still waiting for 2FA... ({w * 2}s)");
                            }
                        }

                        // The 2FA wait ran out; the caller then polls for a manual login.
                        return false;
                    }

                    await IsLoggedInAsync(page);
                    // Any URL change that is neither login-like nor a verification page counts as
                    // success.
                    return true;
                }

                // Error text is read only while the URL has not changed or still looks like a
                // login page. The first non-blank message ends the attempt.
                var error = await GetLoginErrorAsync(page);
                if (!string.IsNullOrEmpty(error))
                {
                    _logger.LogWarning("Login error: {Error}", error);
                    progress?.Report($"Login error: {error}");
                    return false;
                }

                // Reports every 5 polls, so the first message reads "(10s)".
                if (wait % 5 == 0 && wait > 0)
                {
                    progress?.Report($"Waiting for login... ({wait * 2}s)");
                }
            }

            // Reached after 240 s with no URL change and no error message.
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException && !IsBrowserClosedPlaywrightError(ex))
        {
            // Other failures return false so the caller can fall back to a manual login.
            // Cancellation and closed-browser errors are excluded, so they propagate to the public
            // methods.
            _logger.LogWarning(ex, "Auto-login error");
            return false;
        }
    }

    /// <summary>
    /// Checks in order, in the main frame only: a visible password field means not signed in and
    /// overrides everything else; then any account indicator in the document means signed in; then
    /// a URL keyword.
    /// </summary>
    private static async Task<bool> IsLoggedInAsync(IPage page)
    {
        foreach (var selector in PasswordSelectors)
        {
            try
            {
                var el = await page.QuerySelectorAsync(selector);
                if (el != null && await el.IsVisibleAsync())
                    return false;
            }
            catch { }
        }

        // These are tested for presence only, not visibility, so a hidden sign-out link still
        // counts as signed in.
        var accountIndicators = new[]
        {
            "a:has-text('Sign out')", "a:has-text('Log out')", "a:has-text('Sign Off')",
            "[aria-label*='sign out' i]", "[aria-label*='log out' i]",
            "#signout", "#logoff",
            "[class*='account-tile']", "[class*='account-card']", "[data-testid*='account']",
            "#header-navAccount", ".mds-nav", "#accountTileContainer",
        };

        foreach (var selector in accountIndicators)
        {
            try
            {
                var el = await page.QuerySelectorAsync(selector);
                if (el != null)
                    return true;
            }
            catch { }
        }

        // Any URL containing "secure" or "dashboard" anywhere, for example in the host name,
        // counts as signed in.
        var url = page.Url.ToLowerInvariant();
        if (url.Contains("/web/auth") ||
            url.Contains("secure") ||
            url.Contains("dashboard") ||
            url.Contains("account-activity"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The URL keywords are checked first; "auth" matches any URL containing it. Page elements are
    /// checked only when no keyword matches.
    /// </summary>
    private static async Task<bool> Is2FAPageAsync(IPage page)
    {
        var url = page.Url.ToLowerInvariant();
        if (url.Contains("verify") ||
            url.Contains("mfa") ||
            url.Contains("otp") ||
            url.Contains("challenge") ||
            url.Contains("security") ||
            url.Contains("auth"))
        {
            return true;
        }

        // Unquoted "text=" selectors use Playwright's text engine, which matches text contained in
        // an element without regard to case.
        var indicators = new[]
        {
            "text=Verify your identity",
            "text=Enter the code",
            "text=verification code",
            "text=Two-step",
            "text=security code",
            "text=one-time",
            "input[aria-label*='code' i]",
            "input[aria-label*='otp' i]",
        };

        foreach (var selector in indicators)
        {
            try
            {
                var el = await page.QuerySelectorAsync(selector);
                if (el != null)
                    return true;
            }
            catch { }
        }

        return false;
    }

    /// <summary>
    /// A substring test on the lowercased URL, so any path or host containing "logon" or "signin"
    /// counts as a login page.
    /// </summary>
    private static bool IsLoginUrl(string url)
    {
        var lower = url.ToLowerInvariant();
        return lower.Contains("signin") || lower.Contains("sign-in") ||
               lower.Contains("login") || lower.Contains("log-in") ||
               lower.Contains("logon") || lower.Contains("signon");
    }

    /// <summary>
    /// Returns the trimmed text of the first matching element with non-blank text. Empty alert
    /// containers are skipped, and null means no error was found.
    /// </summary>
    private static async Task<string?> GetLoginErrorAsync(IPage page)
    {
        var errorSelectors = new[]
        {
            ".error-message", ".alert-error", ".login-error",
            "[role='alert']", ".error", "#error-message",
        };

        foreach (var selector in errorSelectors)
        {
            try
            {
                var el = await page.QuerySelectorAsync(selector);
                if (el != null)
                {
                    var text = await el.InnerTextAsync();
                    text = text.Trim();
                    if (!string.IsNullOrWhiteSpace(text))
                        return text;
                }
            }
            catch { }
        }

        return null;
    }

    /// <summary>
    /// Polls for login completion when auto-login fails or no credentials are available.
    /// </summary>
    private async Task<bool> PollForLoginAsync(
        IPage page,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        // Waits 2 s before the first check, and runs at most 150 rounds, which is the 5 minutes
        // named in the log below.
        for (int wait = 0; wait < 150; wait++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Delay(2000, cancellationToken);

            if (await IsLoggedInAsync(page))
            {
                _logger.LogInformation("Login detected via polling");
                progress?.Report("Login detected!");
                return true;
            }

            // Reports every 15 polls, which is every 30 s.
            if (wait % 15 == 0 && wait > 0)
            {
                progress?.Report($"Still waiting for login... ({wait * 2}s)");
            }
        }

        _logger.LogWarning("Login polling timed out after 5 minutes");
        return false;
    }

    private async Task PollForStatementsPageAsync(
        IPage page,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        // Returns nothing, so reaching the statements page and running out of time look the same
        // to the caller.
        for (int wait = 0; wait < 150; wait++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Delay(2000, cancellationToken);

            var currentUrl = page.Url.ToLowerInvariant();

            // Only the URL is tested, so a statements view reached without a URL change is not
            // recognised.
            if (StatementKeywords.Any(kw => currentUrl.Contains(kw)))
            {
                _logger.LogInformation("User navigated to statements page: {Url}", page.Url);
                progress?.Report("On statements page!");
                return;
            }

            if (wait % 15 == 0 && wait > 0)
            {
                progress?.Report("Please navigate to statements/documents page...");
            }
        }
    }

    // ──────────────────────────────────────────
    // STATEMENT LINK DISCOVERY — AI + heuristic
    // ──────────────────────────────────────────

    /// <summary>
    /// Finds statement navigation links. First tries AI to analyze the page,
    /// then falls back to heuristic text-based detection.
    /// </summary>
    private async Task<List<ElementInfo>> FindStatementLinksAsync(IPage page)
    {
        // --- AI-first: ask Gemini to find statement navigation links ---
        if (_pageAnalyzer.IsAvailable)
        {
            // When the HTML cannot be read, the analyzer is skipped and the keyword heuristic runs
            // instead.
            var html = await GetTrimmedHtmlAsync(page);
            if (html != null)
            {
                var navLinks = await _pageAnalyzer.FindStatementNavigationAsync(html, ct: default);
                if (navLinks != null && navLinks.Count > 0)
                {
                    var aiResults = new List<ElementInfo>();

                    foreach (var link in navLinks)
                    {
                        try
                        {
                            // The analyzer's selectors are looked up in the main frame only, with
                            // no visibility check.
                            var el = await page.QuerySelectorAsync(link.Selector);
                            if (el != null)
                            {
                                // Returns null for elements with no text, aria-label or title, and
                                // those are dropped.
                                var info = await ExtractElementInfoAsync(el);
                                if (info != null)
                                    aiResults.Add(info);
                            }
                        }
                        catch
                        {
                            // The exception itself is not logged; a selector that fails is skipped
                            // and the next one is tried.
                            _logger.LogDebug("AI selector failed: {Selector}", link.Selector);
                        }
                    }

                    if (aiResults.Count > 0)
                    {
                        _logger.LogInformation("{Count} AI-detected nav link(s) resolved", aiResults.Count);
                        // Results keep the analyzer's order, and FetchStatementAsync then applies
                        // its own text preference when choosing a link.
                        return aiResults;
                    }

                    _logger.LogInformation("AI selectors didn't match any visible elements — falling back");
                }
            }
        }

        // --- Heuristic fallback ---
        var results = new List<ElementInfo>();
        // QuerySelectorAllAsync returns each element once, in document order, even though "nav a"
        // overlaps "a".
        var elements = await page.QuerySelectorAllAsync(
            "a, button, [role='menuitem'], [role='link'], nav a");

        foreach (var element in elements)
        {
            try
            {
                var info = await ExtractElementInfoAsync(element);
                if (info == null) continue;

                // The href is part of the match, so a link whose URL contains a keyword such as
                // "documents" counts even when its label does not.
                var combinedText = $"{info.Text} {info.Href} {info.AriaLabel} {info.Title}".ToLowerInvariant();
                if (StatementKeywords.Any(kw => combinedText.Contains(kw)))
                {
                    results.Add(info);
                }
            }
            catch { }
        }

        return results;
    }

    /// <summary>
    /// Find downloadable statement links or buttons. AI-first, heuristic fallback.
    /// </summary>
    private async Task<List<ElementInfo>> FindDownloadableStatementsAsync(IPage page)
    {
        // --- AI-first: ask Gemini to find download links ---
        if (_pageAnalyzer.IsAvailable)
        {
            var html = await GetTrimmedHtmlAsync(page);
            if (html != null)
            {
                var downloadLinks = await _pageAnalyzer.FindDownloadLinksAsync(html);
                // Before resolving, entries whose Type mentions "display" or "view" are dropped.
                // If that removes all of them, the loop adds nothing and the method falls through
                // to the fixed strategies.
                if (downloadLinks != null && downloadLinks.Count > 0)
                {
                    // Filter out non-download types
                    downloadLinks = downloadLinks
                        .Where(d => !d.Type.Contains("display", StringComparison.OrdinalIgnoreCase)
                                 && !d.Type.Contains("view", StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    var aiResults = new List<ElementInfo>();

                    foreach (var dl in downloadLinks)
                    {
                        try
                        {
                            var el = await page.QuerySelectorAsync(dl.Selector);
                            if (el != null)
                            {
                                // Takes the text of the nearest table row, else of an ancestor
                                // whose class contains "row", else the element's own text. This
                                // carries the statement's date into Text for the month and year
                                // filter.
                                var rowText = await el.EvaluateAsync<string>(
                                    "el => el.closest('tr')?.innerText || el.closest('[class*=row]')?.innerText || el.innerText || ''");
                                var info = await ExtractElementInfoAsync(el);
                                if (info != null)
                                {
                                    var cleanedRowText = CleanWhitespace(rowText);
                                    // ElementInfo is init-only, so a new instance is built. When
                                    // the analyzer returned a date, it is prepended to the row
                                    // text with a dash, for example "Feb 2026 — …".
                                    info = new ElementInfo
                                    {
                                        Tag = info.Tag,
                                        Text = !string.IsNullOrWhiteSpace(dl.Date)
                                            ? $"{dl.Date} — {cleanedRowText}"
                                            : cleanedRowText,
                                        Href = info.Href,
                                        AriaLabel = info.AriaLabel,
                                        Title = info.Title,
                                        Download = info.Download,
                                        ElementHandle = el
                                    };
                                    aiResults.Add(info);
                                }
                            }
                        }
                        catch
                        {
                            _logger.LogDebug("AI download selector failed: {Selector}", dl.Selector);
                        }
                    }

                    if (aiResults.Count > 0)
                    {
                        _logger.LogInformation("{Count} AI-detected download link(s) resolved", aiResults.Count);
                        return aiResults;
                    }

                    _logger.LogInformation("AI download selectors didn't match — falling back");
                }
            }
        }

        // --- Bank-specific: Chase ---
        var results = new List<ElementInfo>();
        // Matches elements whose id contains the listed fragments, or anchors containing an i
        // element with class "download".
        var chaseDlLinks = await page.QuerySelectorAllAsync(
            "[id*='requestThisDocumentLink'], [id*='downloadLink'], a[id*='Document'], a:has(i.download)");

        if (chaseDlLinks.Count > 0)
        {
            _logger.LogDebug("Found {Count} Chase download link(s)", chaseDlLinks.Count);
            foreach (var element in chaseDlLinks)
            {
                try
                {
                    // Uses the same row-text lookup as the analyzer branch, so date filtering sees
                    // the whole row.
                    var rowText = await element.EvaluateAsync<string>(
                        "el => el.closest('tr')?.innerText || el.closest('[class*=row]')?.innerText || el.innerText || ''");
                    var info = await ExtractElementInfoAsync(element);
                    if (info != null)
                    {
                        // Text is replaced with the cleaned row text; the other attributes come
                        // from the element itself.
                        info = new ElementInfo
                        {
                            Tag = info.Tag,
                            Text = CleanWhitespace(rowText),
                            Href = info.Href,
                            AriaLabel = info.AriaLabel,
                            Title = info.Title,
                            Download = info.Download,
                            ElementHandle = element
                        };
                        results.Add(info);
                    }
                }
                catch { }
            }
            // Returns only when at least one match produced an entry; otherwise the table-row scan
            // runs.
            if (results.Count > 0)
                return results;
        }

        // --- Table rows with dates ---
        var rows = await page.QuerySelectorAllAsync("tr, [role='row']");
        // Rows come from both real tr elements and ARIA role="row" containers.
        _logger.LogDebug("Scanning {Count} table rows for statement dates", rows.Count);

        foreach (var row in rows)
        {
            try
            {
                var text = await row.InnerTextAsync();
                text = text.Trim();
                var lower = text.ToLowerInvariant();

                // A row counts as dated when it contains a month name, a month abbreviation, or a
                // numeric date such as "2/15/26".
                bool hasDate = MonthNames.Any(lower.Contains)
                    || MonthAbbreviations.Any(lower.Contains)
                    || System.Text.RegularExpressions.Regex.IsMatch(lower, @"\d{1,2}/\d{1,2}/\d{2,4}");

                if (!hasDate) continue;

                // querySelector returns the first element in document order that matches any of
                // these, not the first selector in the list.
                var linkInRow = await row.QuerySelectorAsync(
                    "a[id*='Document'], a[id*='download'], a:has(i.download), button, a[href]");

                if (linkInRow != null)
                {
                    // Tag is always "tr" here, even for ARIA rows. The handle is the link inside
                    // the row, so the later click lands on the link, not the row.
                    results.Add(new ElementInfo
                    {
                        Tag = "tr",
                        Text = CleanWhitespace(text),
                        Href = await linkInRow.GetAttributeAsync("href") ?? "",
                        AriaLabel = await linkInRow.GetAttributeAsync("aria-label") ?? "",
                        Title = await linkInRow.GetAttributeAsync("title") ?? "",
                        Download = await linkInRow.GetAttributeAsync("download") ?? "",
                        ElementHandle = linkInRow
                    });
                }
            }
            catch { }
        }

        // A later strategy runs only when every earlier one produced nothing.
        if (results.Count > 0)
            return results;

        // --- Generic heuristic: scan all clickable elements ---
        var generalElements = await page.QuerySelectorAllAsync(
            "a, button, [role='link'], [role='button']");

        foreach (var element in generalElements)
        {
            try
            {
                var info = await ExtractElementInfoAsync(element);
                if (info == null) continue;

                // The text, href, aria-label and title are joined so a date or keyword in any of
                // them is seen.
                var text = $"{info.Text} {info.Href} {info.AriaLabel} {info.Title}".ToLowerInvariant();

                bool isPdf = info.Href.Contains(".pdf", StringComparison.OrdinalIgnoreCase);
                bool hasDownloadAttr = !string.IsNullOrEmpty(info.Download);
                bool hasDate = MonthNames.Any(text.Contains)
                    || System.Text.RegularExpressions.Regex.IsMatch(text, @"\d{1,2}/\d{1,2}/\d{2,4}");
                bool hasKeyword = text.Contains("statement") || text.Contains("download")
                    || text.Contains("save") || text.Contains("view pdf");

                // Keeps PDF links, elements with a download attribute, and any element whose
                // combined text contains a month name or numeric date.
                if (isPdf || hasDownloadAttr || (hasDate && hasKeyword) || hasDate)
                {
                    results.Add(info);
                }
            }
            catch { }
        }

        return results;
    }

    /// <summary>
    /// From a list of candidate download elements, picks the one most likely to trigger a PDF download.
    /// Points preferred: presence of a download icon (i.download / class*="download"), id containing
    /// "requestThisDocument" (Chase pattern), or a PDF href.
    /// Falls back to the first candidate if nothing stands out.
    /// </summary>
    private static async Task<ElementInfo?> SelectBestDownloadCandidateAsync(List<ElementInfo> pool)
    {
        // Picks the first candidate with download markers, then the first whose id contains
        // "requestThisDocument", then the first in the list.
        if (pool.Count == 0) return null;

        // Score each candidate
        foreach (var candidate in pool)
        {
            // Candidates without a handle cannot be inspected and are skipped in both passes.
            if (candidate.ElementHandle == null) continue;
            try
            {
                // Check for embedded download <i> icon or class containing "download"
                var hasDlIcon = await candidate.ElementHandle.EvaluateAsync<bool>(
                    "el => !!el.querySelector('i.download, [class*=\"download\"]') || el.classList?.toString().includes('download') || el.id?.includes('download')");
                // The script looks for a descendant with a "download" class, a class list
                // containing "download", or an id containing the lowercase word "download".
                if (hasDlIcon)
                    return candidate; // high-confidence winner
            }
            catch { }
        }

        // Second pass: look for id containing "requestThisDocument" (Chase download link pattern)
        foreach (var candidate in pool)
        {
            if (candidate.ElementHandle == null) continue;
            try
            {
                // A missing id attribute becomes an empty string, so the Contains check below
                // never sees null.
                var id = await candidate.ElementHandle.GetAttributeAsync("id") ?? "";
                if (id.Contains("requestThisDocument", StringComparison.OrdinalIgnoreCase))
                    return candidate;
            }
            catch { }
        }

        // Fallback: first candidate
        return pool.FirstOrDefault();
    }

    /// <summary>
    /// Reads tag, trimmed inner text and four attributes, defaulting missing attributes to empty
    /// strings. Exceptions are left to the callers, which wrap each call in a try.
    /// </summary>
    private static async Task<ElementInfo?> ExtractElementInfoAsync(IElementHandle element)
    {
        var tag = await element.EvaluateAsync<string>("el => el.tagName?.toLowerCase() ?? ''");
        var text = (await element.InnerTextAsync()).Trim();
        var href = await element.GetAttributeAsync("href") ?? "";
        var ariaLabel = await element.GetAttributeAsync("aria-label") ?? "";
        var title = await element.GetAttributeAsync("title") ?? "";
        var download = await element.GetAttributeAsync("download") ?? "";

        // Elements with no text, aria-label or title, such as unlabelled icon links, give null and
        // are left out of discovery.
        if (string.IsNullOrWhiteSpace(text) && string.IsNullOrWhiteSpace(ariaLabel) &&
            string.IsNullOrWhiteSpace(title))
        {
            return null;
        }

        // Line breaks in the text are turned into spaces, so multi-line labels can be logged and
        // matched as one line.
        return new ElementInfo
        {
            Tag = tag,
            Text = text.Replace("\n", " ").Replace("\r", ""),
            Href = href,
            AriaLabel = ariaLabel,
            Title = title,
            Download = download,
            ElementHandle = element
        };
    }

    /// <summary>
    /// Reads a downloaded file using Playwright's SaveAs, which works for all download types
    /// (HTTP, blob URLs, browser-generated PDFs, postMessage responses).
    /// </summary>
    private static async Task<(byte[] content, string fileName)> ReadDownloadAsBytesAsync(IDownload download)
    {
        // Falls back to "statement.pdf" when no suggested name is available; the name is returned
        // to the caller and drives GetContentType.
        var fileName = download.SuggestedFilename ?? "statement.pdf";
        // A GUID makes each temp name unique, and the original extension is kept on the saved
        // copy.
        var tempPath = Path.Combine(Path.GetTempPath(), $"ol-fetch-{Guid.NewGuid()}{Path.GetExtension(fileName)}");

        try
        {
            // SaveAsAsync copies the browser's file to the temp path, and the bytes are then read
            // into memory.
            await download.SaveAsAsync(tempPath);
            var bytes = await File.ReadAllBytesAsync(tempPath);
            return (bytes, fileName);
        }
        finally
        {
            // The temp copy is deleted whether or not reading succeeded; a failed delete is
            // ignored.
            try { File.Delete(tempPath); } catch { }
        }
    }

    private static string NormalizeUrl(string url)
    {
        url = url.Trim();
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            url = "https://" + url;
        }
        return url;
    }

    /// <summary>
    /// Looks only at the extension, ignoring case, so "Statement.PDF" gives "application/pdf". A
    /// name without an extension gives "application/octet-stream".
    /// </summary>
    internal static string GetContentType(string fileName)
    {
        var ext = Path.GetExtension(fileName)?.ToLowerInvariant();
        return ext switch
        {
            ".pdf" => "application/pdf",
            ".csv" => "text/csv",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            _ => "application/octet-stream"
        };
    }

    /// <summary>
    /// Recognises a closed window or connection by case-insensitive substrings of the exception
    /// message.
    /// </summary>
    private static bool IsBrowserClosedError(PlaywrightException ex)
    {
        return ex.Message.Contains("Browser closed", StringComparison.OrdinalIgnoreCase) ||
               ex.Message.Contains("has been closed", StringComparison.OrdinalIgnoreCase) ||
               ex.Message.Contains("Target closed", StringComparison.OrdinalIgnoreCase) ||
               ex.Message.Contains("Connection closed", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lets a catch filter on a general Exception apply the same test as IsBrowserClosedError.
    /// </summary>
    private static bool IsBrowserClosedPlaywrightError(Exception ex)
    {
        return ex is PlaywrightException playwrightException && IsBrowserClosedError(playwrightException);
    }

    /// <summary>
    /// Skips null, and ignores errors from closing a context that may already be gone.
    /// </summary>
    private static async Task SafeCloseContextAsync(IBrowserContext? context)
    {
        if (context != null)
        {
            try { await context.CloseAsync(); } catch { }
        }
    }

    /// <summary>
    /// Shortens to max characters including the ellipsis: a 100-character text with max 80 keeps 77
    /// characters plus "...". Null or empty gives "(empty)".
    /// </summary>
    private static string Truncate(string? value, int max) =>
        string.IsNullOrEmpty(value) ? "(empty)" : value.Length > max ? value[..(max - 3)] + "..." : value;

    /// <summary>
    /// Trims, turns "\n" and tabs into spaces and removes "\r", so "a\r\nb" becomes "a b". Runs of
    /// spaces are not collapsed.
    /// </summary>
    private static string CleanWhitespace(string text) =>
        text.Trim().Replace("\n", " ").Replace("\r", "").Replace("\t", " ");

    /// <summary>
    /// Holds a snapshot of an element's text and attributes together with its live handle. The text
    /// drives matching and logging, and the handle is what gets clicked.
    /// </summary>
    private class ElementInfo
    {
        /// <summary>
        /// Points into the page as it was when discovered; navigating away makes the handle stale.
        /// </summary>
        public IElementHandle? ElementHandle { get; init; }
        public string Tag { get; init; } = "";
        public string Text { get; init; } = "";
        public string Href { get; init; } = "";
        public string AriaLabel { get; init; } = "";
        public string Title { get; init; } = "";
        public string Download { get; init; } = "";
    }
}
