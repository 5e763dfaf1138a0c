using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RenlaRa.Infrastructure.Data.PostgreSql;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260603185930_AddInstanceSettings")]
    public partial class AddInstanceSettings : Migration
    {
        public AddInstanceSettings()
        {
        }
    }
}
