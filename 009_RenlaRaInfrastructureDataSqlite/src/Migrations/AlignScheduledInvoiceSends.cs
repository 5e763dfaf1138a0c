using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <summary>
    /// AddInvoiceDeliveryQueue created ScheduledInvoiceSends with the columns of an earlier design
    /// of the send queue (recipient and message snapshots, separate generation and send attempt
    /// counters, UTC-suffixed timestamps). This brings the table to the columns the entity maps:
    /// the kept values are renamed, the attempt outcome columns and the row version are added, and
    /// the snapshot columns are dropped.
    /// </summary>
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20261021160000_AlignScheduledInvoiceSends")]
    public partial class AlignScheduledInvoiceSends : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "RecipientsSnapshot",
                table: "ScheduledInvoiceSends",
                newName: "RecipientEmail");

            migrationBuilder.RenameColumn(
                name: "SendAttempts",
                table: "ScheduledInvoiceSends",
                newName: "AttemptCount");

            migrationBuilder.RenameColumn(
                name: "CreatedAtUtc",
                table: "ScheduledInvoiceSends",
                newName: "CreatedAt");

            migrationBuilder.RenameColumn(
                name: "UpdatedAtUtc",
                table: "ScheduledInvoiceSends",
                newName: "ModifiedAt");

            migrationBuilder.AddColumn<DateTime>(
                name: "LastAttemptAt",
                table: "ScheduledInvoiceSends",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "LastError",
                table: "ScheduledInvoiceSends",
                type: "TEXT",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "SentAt",
                table: "ScheduledInvoiceSends",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Version",
                table: "ScheduledInvoiceSends",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.DropColumn(
                name: "GenerationAttempts",
                table: "ScheduledInvoiceSends");

            migrationBuilder.DropColumn(
                name: "SnapshotTakenAtUtc",
                table: "ScheduledInvoiceSends");

            migrationBuilder.DropColumn(
                name: "CustomMessageSnapshot",
                table: "ScheduledInvoiceSends");

            migrationBuilder.DropColumn(
                name: "ReadyAtUtc",
                table: "ScheduledInvoiceSends");
        }

        /// <summary>
        /// The drops above rebuild the table on SQLite, which needs the model this leaves: the
        /// current one.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
            => RenlaRaDbContextModelSnapshot.Build(modelBuilder);
    }
}
