namespace RenlaRa.Application.Statements.Services;

/// <summary>
/// Selectors for login form fields.
/// </summary>
public record LoginFormSelectors(
    string? UsernameSelector,
    string? PasswordSelector,
    string? SubmitSelector,
    string? RememberMeSelector);
