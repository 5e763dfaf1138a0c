using RenlaRa.Application.Common.Models;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Immutable description of the server-credential prompt needed when the user
/// selects a remote provider in server mode.
/// </summary>
public sealed record ServerCredentialRequest(
    DatabaseProvider Provider,
    string ServerOrHost,
    string Database,
    string Username,
    string Reason);
