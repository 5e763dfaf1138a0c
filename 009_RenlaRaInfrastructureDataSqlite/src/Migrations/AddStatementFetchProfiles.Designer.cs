using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260318191800_AddStatementFetchProfiles")]
    public partial class AddStatementFetchProfiles : Migration
    {
    }
}
