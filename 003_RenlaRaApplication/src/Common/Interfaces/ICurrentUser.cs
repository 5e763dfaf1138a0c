/*
 * Exposes the signed-in user; UserId and UserName are nullable.
 */
namespace RenlaRa.Application.Common.Interfaces;

public interface ICurrentUser
{
    Guid? UserId { get; }
    string? UserName { get; }
    bool IsAuthenticated { get; }
}
