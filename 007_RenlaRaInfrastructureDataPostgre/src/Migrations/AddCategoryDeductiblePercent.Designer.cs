using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RenlaRa.Infrastructure.Data.PostgreSql;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260313230451_AddCategoryDeductiblePercent")]
    public partial class AddCategoryDeductiblePercent : Migration
    {
    }
}
