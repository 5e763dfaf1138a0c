using Microsoft.EntityFrameworkCore.Migrations;

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    public partial class AddStatementFetchProfiles : Migration
    {
    }
}
