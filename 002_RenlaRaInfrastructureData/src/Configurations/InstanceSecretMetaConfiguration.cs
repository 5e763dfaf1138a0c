/*
 * Maps the instance secret metadata entity to the InstanceSecretMeta table for Entity Framework
 * Core. The converted id is never generated by the database, the salt holds up to 64 characters,
 * three Argon2 settings are required, and the verifier holds up to 500 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using RenlaRa.Domain.Settings;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class InstanceSecretMetaConfiguration : IEntityTypeConfiguration<InstanceSecretMeta>
{
    public void Configure(EntityTypeBuilder<InstanceSecretMeta> builder)
    {
        builder.ToTable("InstanceSecretMeta");

        builder.HasKey(m => m.Id);
        builder.Property(m => m.Id)
            .HasConversion<InstanceSecretMetaIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        builder.Property(m => m.Salt)
            .IsRequired()
            .HasMaxLength(64);

        builder.Property(m => m.Argon2MemoryKb)
            .IsRequired();

        builder.Property(m => m.Argon2Iterations)
            .IsRequired();

        builder.Property(m => m.Argon2Parallelism)
            .IsRequired();

        builder.Property(m => m.Verifier)
            .IsRequired()
            .HasMaxLength(500);

        builder.Property(m => m.CreatedAt)
            .IsRequired();

        builder.Property(m => m.ModifiedAt)
            .IsRequired();

        // Version is a concurrency token, so an update whose original Version no longer matches
        // the stored row affects no rows and EF throws a concurrency exception.
        builder.Property(m => m.Version)
            .IsRequired()
            .IsConcurrencyToken();

        builder.Ignore(m => m.DomainEvents);
    }
}
