using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RenlaRa.Infrastructure.Data;

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

public partial class AddThumbnailAndStatementContentHash : Migration
{
}
