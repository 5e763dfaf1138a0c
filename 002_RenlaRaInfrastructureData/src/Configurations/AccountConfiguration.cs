/*
 * Maps Account to the Accounts table. HasMoney turns each of the two Money balances into an amount
 * and currency column pair, and the owned institution and account-number values are flattened into
 * renamed columns of the same row rather than tables of their own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Account to one Accounts row; the institution and masked account number are stored as prefixed columns on the same row.
/// </summary>
public class AccountConfiguration : IEntityTypeConfiguration<Account>
{
    public void Configure(EntityTypeBuilder<Account> builder)
    {
        builder.ToTable("Accounts");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(a => a.Name).IsRequired().HasMaxLength(200);
        builder.Property(a => a.Notes).HasMaxLength(4000);
        builder.Property(a => a.AccountUrl).HasMaxLength(2000);
        builder.Property(a => a.StatementDownloadFolder).HasMaxLength(500);
        builder.Property(a => a.LastStatementFileName).HasMaxLength(260);

        // HasMoney makes two required columns, so this line yields OpeningBalance (decimal 18,2)
        // and OpeningBalanceCurrency (three characters); an account can't be saved without both.
        builder.HasMoney(a => a.OpeningBalance, "OpeningBalance");
        builder.HasMoney(a => a.CurrentBalance, "CurrentBalance");

        builder.OwnsOne(a => a.Institution, i =>
        {
            // The explicit column names replace EF's default owned-type names such as
            // Institution_Name.
            i.Property(x => x.Name).HasColumnName("InstitutionName").HasMaxLength(200);
            i.Property(x => x.RoutingNumber).HasColumnName("InstitutionRoutingNumber").HasMaxLength(20);
            i.Property(x => x.Website).HasColumnName("InstitutionWebsite").HasMaxLength(500);
            i.Property(x => x.Phone).HasColumnName("InstitutionPhone").HasMaxLength(50);
        });

        builder.OwnsOne(a => a.AccountNumber, n =>
        {
            n.Property(x => x.MaskedNumber).HasColumnName("AccountNumberMasked").HasMaxLength(50);
            n.Property(x => x.LastFourDigits).HasColumnName("AccountNumberLastFour").HasMaxLength(4);
        });

        // Neither index is unique, so two accounts may share a name; the indexes only speed
        // lookups by name and by status.
        builder.HasIndex(a => a.Name);
        builder.HasIndex(a => a.Status);
    }
}
