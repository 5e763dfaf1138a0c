using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Chat;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Data;

/// <summary>
/// Repository reads against a new SQLite company file, made as the Desktop's file service makes one.
/// </summary>
public sealed class RepositoryReadTests
{
    [Fact]
    public async Task Chat_session_lookup_gives_the_creation_date()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var repository = file.Services.GetRequiredService<IChatSessionRepository>();
        var session = ChatSession.Create("Budget questions", AIProvider.Claude);
        await Task.Delay(50);
        await repository.AddAsync(session);
        await file.Services.GetRequiredService<IUnitOfWork>().SaveChangesAsync();

        var lookup = Assert.Single(await repository.GetLookupAsync());

        Assert.NotEqual(session.LastMessageAt, session.CreatedAt);
        Assert.Equal(session.CreatedAt, lookup.CreatedAt);
    }
}
