using Microsoft.EntityFrameworkCore;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    public partial class AddInvoiceDeliveryQueue
    {
        /// <summary>
        /// SQLite drops AutoSend by rebuilding RecurringInvoices, which needs the table as this
        /// migration leaves it: the current model without the CC and BCC columns that the next two
        /// migrations add.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            RenlaRaDbContextModelSnapshot.Build(modelBuilder);
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoice", b =>
            {
                b.Ignore("CcEmail");
                b.Ignore("BccEmail");
            });
        }
    }
}
