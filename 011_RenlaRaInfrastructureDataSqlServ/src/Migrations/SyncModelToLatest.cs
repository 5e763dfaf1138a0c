namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260303223630_SyncModelToLatest")]
    public partial class SyncModelToLatest : Migration
    {
    }
}
