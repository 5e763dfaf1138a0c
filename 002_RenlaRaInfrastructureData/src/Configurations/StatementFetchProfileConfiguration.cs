/*
 * Stores statement fetch profiles with ids the application assigns, a required page URL, and
 * optional selectors, date format, failure reason and notes. Each profile links to an account, and
 * deleting the account deletes its profile.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Statements;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps StatementFetchProfile to the StatementFetchProfiles table; one profile per account, deleted with it.
/// </summary>
public class StatementFetchProfileConfiguration : IEntityTypeConfiguration<StatementFetchProfile>
{
    public void Configure(EntityTypeBuilder<StatementFetchProfile> builder)
    {
        builder.ToTable("StatementFetchProfiles");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(p => p.StatementsPageUrl).IsRequired().HasMaxLength(2000);
        builder.Property(p => p.StatementLinkSelector).HasMaxLength(1000);
        builder.Property(p => p.DateTextSelector).HasMaxLength(1000);
        builder.Property(p => p.DateFormat).HasMaxLength(100);
        builder.Property(p => p.FailureReason).HasMaxLength(2000);
        builder.Property(p => p.Notes).HasMaxLength(4000);

        // There is no navigation in either direction, and deleting an account deletes its profile
        // row.
        builder.HasOne<Account>()
            .WithMany()
            .HasForeignKey(p => p.AccountId)
            .OnDelete(DeleteBehavior.Cascade);

        // The unique index lets an AccountId appear at most once, so saving a second profile for
        // the same account fails.
        builder.HasIndex(p => p.AccountId).IsUnique();
    }
}
