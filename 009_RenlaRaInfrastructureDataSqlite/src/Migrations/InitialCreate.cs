/*
 * Reverses the database schema for this migration by dropping each listed table in turn, leaving
 * none of them in the SQLite database. Entity Framework Core calls Down when a migration is rolled
 * back, for example when the database is moved to an earlier migration. The order of the drop
 * calls matters: a table that another table refers to by foreign key should only be dropped once
 * the table that refers to it is already gone.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops run one after another in the order written, so a table that refers to another
            // must appear above the table it refers to.
            migrationBuilder.DropTable(
                name: "AISettings");

            migrationBuilder.DropTable(
                name: "AIUsageRecords");

            migrationBuilder.DropTable(
                name: "AmazonCaptures");

            migrationBuilder.DropTable(
                name: "AmazonChargeOrders");

            migrationBuilder.DropTable(
                name: "AmazonInvoiceItems");

            migrationBuilder.DropTable(
                name: "AmazonOrderItems");

            migrationBuilder.DropTable(
                name: "AttachmentLinks");

            migrationBuilder.DropTable(
                name: "BankStatementTemplates");

            migrationBuilder.DropTable(
                name: "BillPayments");

            migrationBuilder.DropTable(
                name: "BudgetCategories");

            migrationBuilder.DropTable(
                name: "Categories");

            migrationBuilder.DropTable(
                name: "CategoryRules");

            migrationBuilder.DropTable(
                name: "CategoryScheduleCMappings");

            migrationBuilder.DropTable(
                name: "ChatMessages");

            // Customers is dropped in the first group, ahead of Invoices further down, so moving
            // it below Invoices changes the order the steps run in.
            migrationBuilder.DropTable(
                name: "Customers");

            migrationBuilder.DropTable(
                name: "DuplicateResolutions");

            migrationBuilder.DropTable(
                name: "Holdings");

            migrationBuilder.DropTable(
                name: "InvestmentTransactions");

            migrationBuilder.DropTable(
                name: "InvoiceLineItems");

            migrationBuilder.DropTable(
                name: "InvoicePayments");

            migrationBuilder.DropTable(
                name: "LinkedBrokerAccounts");

            migrationBuilder.DropTable(
                name: "MileageEntries");

            migrationBuilder.DropTable(
                name: "PayeePatterns");

            migrationBuilder.DropTable(
                name: "PendingBankTransactions");

            // Standalone drops are easiest to move within the first group, but keep each one above
            // any table it might reference.
            migrationBuilder.DropTable(
                name: "PriceHistory");

            migrationBuilder.DropTable(
                name: "RecategorizationRuns");

            migrationBuilder.DropTable(
                name: "RecategorizationSnapshots");

            migrationBuilder.DropTable(
                name: "Reconciliations");

            migrationBuilder.DropTable(
                name: "RecurringInvoiceLineItems");

            migrationBuilder.DropTable(
                name: "ScheduledTransactions");

            migrationBuilder.DropTable(
                name: "Services");

            migrationBuilder.DropTable(
                name: "StatementLines");

            migrationBuilder.DropTable(
                name: "StatementParserVersions");

            migrationBuilder.DropTable(
                name: "Tags");

            migrationBuilder.DropTable(
                name: "TransactionSplits");

            migrationBuilder.DropTable(
                name: "TransactionTags");

            migrationBuilder.DropTable(
                name: "TransferLinks");

            migrationBuilder.DropTable(
                name: "TransferPatterns");

            migrationBuilder.DropTable(
                name: "UserPreferences");

            migrationBuilder.DropTable(
                name: "Vendors");

            // From here the tables being dropped are ones whose names match the earlier Amazon
            // tables that were just removed, such as AmazonCaptures and AmazonChargeOrders above
            // AmazonCharges.
            migrationBuilder.DropTable(
                name: "AmazonCharges");

            migrationBuilder.DropTable(
                name: "AmazonInvoices");

            migrationBuilder.DropTable(
                name: "AmazonOrders");

            migrationBuilder.DropTable(
                name: "Attachments");

            migrationBuilder.DropTable(
                name: "BillReminders");

            migrationBuilder.DropTable(
                name: "Budgets");

            migrationBuilder.DropTable(
                name: "ChatSessions");

            migrationBuilder.DropTable(
                name: "Securities");

            // Invoices comes after InvoiceLineItems, InvoicePayments and Customers in this list,
            // so those tables are already gone when it is dropped.
            migrationBuilder.DropTable(
                name: "Invoices");

            migrationBuilder.DropTable(
                name: "BrokerConnections");

            migrationBuilder.DropTable(
                name: "Vehicles");

            migrationBuilder.DropTable(
                name: "PayeeMasters");

            migrationBuilder.DropTable(
                name: "LinkedBankAccounts");

            migrationBuilder.DropTable(
                name: "RecurringInvoices");

            // Statements follows StatementLines, and StatementParsers follows
            // StatementParserVersions, which keeps each related pair in the same order.
            migrationBuilder.DropTable(
                name: "Statements");

            migrationBuilder.DropTable(
                name: "StatementParsers");

            // Transactions is dropped after TransactionSplits, TransactionTags, TransferLinks and
            // the other tables above it.
            migrationBuilder.DropTable(
                name: "Transactions");

            // BankConnections comes after LinkedBankAccounts and PendingBankTransactions, so both
            // are removed before it.
            migrationBuilder.DropTable(
                name: "BankConnections");

            // Accounts is dropped last, after every other table in this list, so it is the final
            // table this rollback removes.
            migrationBuilder.DropTable(
                name: "Accounts");
        }
    }
}
