using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Infrastructure.Data.DataModels;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps the Transactions–Tags join rows, keyed by both raw Guids; the repositories remove the rows of a deleted tag.
/// </summary>
public class TransactionTagConfiguration : IEntityTypeConfiguration<TransactionTag>
{
    public void Configure(EntityTypeBuilder<TransactionTag> builder)
    {
        builder.ToTable("TransactionTags");

        builder.HasKey(tt => new { tt.TransactionId, tt.TagId });

        builder.HasIndex(tt => tt.TagId);
    }
}
