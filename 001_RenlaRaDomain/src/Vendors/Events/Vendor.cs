/*
 * Declares immutable domain event records for vendor reactivation, address, 1099 eligibility and
 * tax id changes, each keyed by VendorId.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Domain.Vendors.Events;

public record VendorReactivatedEvent(
    VendorId VendorId,
    string Name) : DomainEvent;

public record VendorAddressUpdatedEvent(
    VendorId VendorId,
    Address? NewAddress) : DomainEvent;

public record Vendor1099EligibilityChangedEvent(
    VendorId VendorId,
    bool Is1099Eligible) : DomainEvent;

/// <summary>
/// Carries only whether a tax id is present, never its value.
/// </summary>
public record VendorTaxIdUpdatedEvent(
    VendorId VendorId,
    bool HasTaxId) : DomainEvent;
