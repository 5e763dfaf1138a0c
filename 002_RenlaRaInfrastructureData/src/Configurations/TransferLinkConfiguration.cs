using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps TransferLink to the TransferLinks table; a transaction takes part in at most one link per side.
/// </summary>
public class TransferLinkConfiguration : IEntityTypeConfiguration<TransferLink>
{
    public void Configure(EntityTypeBuilder<TransferLink> builder)
    {
        builder.ToTable("TransferLinks");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(l => l.AmountDifference).HasPrecision(18, 2);
        builder.Property(l => l.OutgoingAccountHint).HasMaxLength(200);
        builder.Property(l => l.IncomingAccountHint).HasMaxLength(200);

        builder.HasIndex(l => l.OutgoingTransactionId);
        builder.HasIndex(l => l.IncomingTransactionId);
    }
}
