/*
 * Declares the domain events the vendor aggregate raises when it is created, updated or
 * deactivated.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Vendors.Events;

public record VendorCreatedEvent(VendorId VendorId, string Name, string? Email) : DomainEvent;
public record VendorUpdatedEvent(VendorId VendorId, string PropertyName) : DomainEvent;
public record VendorDeactivatedEvent(VendorId VendorId, string Name) : DomainEvent;
