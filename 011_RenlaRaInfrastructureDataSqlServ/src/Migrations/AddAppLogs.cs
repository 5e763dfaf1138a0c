using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260713195623_AddAppLogs")]
    public partial class AddAppLogs : Migration
    {
    }
}
