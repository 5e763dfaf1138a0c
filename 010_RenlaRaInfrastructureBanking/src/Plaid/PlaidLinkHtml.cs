namespace RenlaRa.Infrastructure.Banking.Plaid;

/// <summary>
/// HTML template for Plaid Link integration.
/// This page loads the Plaid Link SDK and handles the OAuth flow,
/// communicating results back to the C# app via a custom URL scheme.
/// </summary>
public static class PlaidLinkHtml
{
    // Template with placeholder that gets replaced at runtime
    private const string Template = """
        <!DOCTYPE html>
        <html>
        <head>
            <meta charset="UTF-8">
            <meta name="viewport" content="width=device-width, initial-scale=1">
            <title>Connect Your Bank - RenlaRa</title>
            <script src="https://cdn.plaid.com/link/v2/stable/link-initialize.js"></script>
            <style>
                body {
                    font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Helvetica, Arial, sans-serif;
                    display: flex;
                    justify-content: center;
                    align-items: center;
                    height: 100vh;
                    margin: 0;
                    background-color: #f5f5f5;
                }
                .loading {
                    text-align: center;
                    color: #666;
                }
                .spinner {
                    border: 3px solid #f3f3f3;
                    border-top: 3px solid #3498db;
                    border-radius: 50%;
                    width: 40px;
                    height: 40px;
                    animation: spin 1s linear infinite;
                    margin: 0 auto 16px;
                }
                @keyframes spin {
                    0% { transform: rotate(0deg); }
                    100% { transform: rotate(360deg); }
                }
                .error {
                    color: #e74c3c;
                    padding: 20px;
                    text-align: center;
                }
            </style>
        </head>
        <body>
            <div id="content" class="loading">
                <div class="spinner"></div>
                <p>Connecting to your bank...</p>
            </div>
            <script>
                (function() {
                    try {
                        // Initialize Plaid Link with the token
                        const handler = Plaid.create({
                            token: '{LINK_TOKEN_PLACEHOLDER}',
                            onSuccess: function(public_token, metadata) {
                                // Send success data back to C# via custom URL scheme
                                const institutionName = metadata.institution ? metadata.institution.name : 'Unknown';
                                const institutionId = metadata.institution ? metadata.institution.institution_id : '';
                                window.location.href = 'plaid-success://result?public_token=' +
                                    encodeURIComponent(public_token) +
                                    '&institution=' + encodeURIComponent(institutionName) +
                                    '&institution_id=' + encodeURIComponent(institutionId);
                            },
                            onExit: function(err, metadata) {
                                if (err != null) {
                                    // Handle error
                                    window.location.href = 'plaid-error://result?code=' +
                                        encodeURIComponent(err.error_code || 'unknown') +
                                        '&msg=' + encodeURIComponent(err.error_message || 'An error occurred');
                                } else {
                                    // User cancelled
                                    window.location.href = 'plaid-exit://result';
                                }
                            },
                            onEvent: function(eventName, metadata) {
                                // Optional: Track events for analytics
                                console.log('Plaid event:', eventName, metadata);
                            }
                        });

                        // Auto-open Plaid Link on page load
                        handler.open();
                    } catch (error) {
                        // Show error if initialization fails
                        document.getElementById('content').innerHTML =
                            '<div class="error">' +
                            '<p>Failed to initialize bank connection.</p>' +
                            '<p>' + error.message + '</p>' +
                            '</div>';
                    }
                })();
            </script>
        </body>
        </html>
        """;

    /// <summary>
    /// Generate the Plaid Link HTML with the provided link token.
    /// </summary>
    /// <param name="linkToken">Plaid link token from the API.</param>
    /// <returns>Complete HTML string ready to display in WebView.</returns>
    public static string GetHtml(string linkToken)
    {
        // string.Replace swaps every occurrence of the placeholder, and the template holds it
        // once, as the token value inside the single-quoted string passed to Plaid.create. The
        // token goes in as given, with nothing escaped, so the page reads it correctly only when
        // it holds no single quote, backslash or line break. The method keeps no state, so each
        // call returns a separate page built from the unchanged constant. On .NET, a null token
        // counts as empty, which leaves token: '' in the script.
        return Template.Replace("{LINK_TOKEN_PLACEHOLDER}", linkToken);
    }
}
