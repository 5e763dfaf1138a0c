using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260602172638_AddThumbnailAndStatementContentHash")]
    public partial class AddThumbnailAndStatementContentHash : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "ContentHash",
                table: "Statements",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ThumbnailContentHash",
                table: "Attachments",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);
        }
    }
}
