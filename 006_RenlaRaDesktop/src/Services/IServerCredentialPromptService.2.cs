using RenlaRa.Application.Common.Models;

namespace RenlaRa.Desktop.Services;

/// <summary>Single point of access for prompting the user for server credentials.</summary>
public interface IServerCredentialPromptService
{
    /// <summary>
    /// Shows the prompt described by request and returns what the user chose.
    /// </summary>
    Task<ServerCredentialResult> PromptAsync(ServerCredentialRequest request);
}
