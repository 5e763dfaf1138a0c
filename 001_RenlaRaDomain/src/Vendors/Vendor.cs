/*
 * Vendor aggregate holding contact, tax, default-mapping and active-status data, with all setters
 * private so that changes go through its methods. Each text mutator trims its input, turns blank
 * input into null, checks a maximum length, and returns without effect when the stored value is
 * unchanged. Otherwise it increments the version. Most mutators also record a domain event, but
 * website, account number, notes, default category and default payment method changes only bump
 * the version. Both Create overloads build through the private constructor, which raises the
 * created event.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Exceptions;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Vendors.Events;

namespace RenlaRa.Domain.Vendors;

/// <summary>
/// Vendor aggregate - represents any entity paid for goods/services.
/// </summary>
public class Vendor : AggregateRoot<VendorId>
{
    public string Name { get; private set; }
    public string? ContactName { get; private set; }
    public string? Email { get; private set; }
    public string? Phone { get; private set; }
    public Address? Address { get; private set; }

    // Tax Information
    public TaxIdType? TaxIdType { get; private set; }
    /// <summary>
    /// SetTaxId stores this value exactly as given after trimming, and HasTaxId only checks that it
    /// is non-empty.
    /// </summary>
    public string? EncryptedTaxId { get; private set; }
    public bool Is1099Eligible { get; private set; }

    // Default mappings
    public CategoryId? DefaultCategoryId { get; private set; }
    public PaymentMethod? DefaultPaymentMethod { get; private set; }

    public string? Notes { get; private set; }
    public string? Website { get; private set; }

    // Vendor-level identifier (some vendors assign account # to you)
    public string? AccountNumber { get; private set; }

    /// <summary>
    /// New vendors start active. Deactivate and Reactivate flip this flag only when it actually
    /// changes.
    /// </summary>
    public bool IsActive { get; private set; } = true;

    /// <summary>
    /// Gets the display name (Name, with ContactName appended when it differs).
    /// </summary>
    public string DisplayName =>
        string.IsNullOrWhiteSpace(ContactName) || ContactName == Name
            ? Name
            : $"{Name} ({ContactName})";

    /// <summary>
    /// Does vendor have a tax ID on file?
    /// </summary>
    public bool HasTaxId => !string.IsNullOrEmpty(EncryptedTaxId);

    /// <summary>
    /// Is vendor missing required 1099 tax information?
    /// </summary>
    public bool NeedsTaxId => Is1099Eligible && !HasTaxId;

    /// <summary>
    /// Gets summary for search/list display.
    /// </summary>
    public string Summary
    {
        get
        {
            // Blank parts are skipped. For example, ContactName "Ann", no Email and Phone "555"
            // gives "Ann • 555".
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(ContactName))
                parts.Add(ContactName);
            if (!string.IsNullOrWhiteSpace(Email))
                parts.Add(Email);
            if (!string.IsNullOrWhiteSpace(Phone))
                parts.Add(Phone);

            return parts.Count > 0 ? string.Join(" • ", parts) : "No contact info";
        }
    }

    /// <summary>
    /// Skips name validation and raises no created event. The Create factories use the other
    /// constructor instead.
    /// </summary>
    private Vendor() { }

    private Vendor(VendorId id, string name) : base(id)
    {
        // The length check runs on the untrimmed argument, so surrounding spaces count toward the
        // 200 limit.
        Guard.NotNullOrWhiteSpace(name);
        Guard.MaxLength(name, 200);

        Name = name.Trim();

        // The created event carries no email here. The contact overload of Create replaces this
        // event with one that does.
        AddDomainEvent(new VendorCreatedEvent(Id, Name, null));
    }

    /// <summary>
    /// Creates a new vendor.
    /// </summary>
    public static Vendor Create(string name)
    {
        return new Vendor(VendorId.New(), name);
    }

    /// <summary>
    /// Creates a vendor with basic contact info.
    /// </summary>
    public static Vendor Create(
        string name,
        string? contactName,
        string? email,
        string? phone,
        bool is1099Eligible = false)
    {
        var vendor = new Vendor(VendorId.New(), name);

        // Each Update call below bumps the version and queues an update event. The queued events
        // are discarded later in this method, but the version increments remain.
        if (!string.IsNullOrWhiteSpace(contactName))
            vendor.UpdateContactName(contactName);

        if (!string.IsNullOrWhiteSpace(email))
            vendor.UpdateEmail(email);

        if (!string.IsNullOrWhiteSpace(phone))
            vendor.UpdatePhone(phone);

        // This assigns the field directly rather than calling Set1099Eligibility, so no
        // eligibility event is raised and the version is not incremented.
        vendor.Is1099Eligible = is1099Eligible;

        // Clearing removes both the constructor's created event and the update events, leaving
        // exactly one created event. That event carries the email argument as passed, not the
        // trimmed Email.
        vendor.ClearDomainEvents();
        vendor.AddDomainEvent(new VendorCreatedEvent(vendor.Id, vendor.Name, email));

        return vendor;
    }

    public void UpdateName(string name)
    {
        Guard.NotNullOrWhiteSpace(name);
        Guard.MaxLength(name, 200);

        var trimmed = name.Trim();
        // The comparison uses the trimmed value, so renaming "Acme" to " Acme " is a no-op.
        if (Name == trimmed) return;

        Name = trimmed;
        IncrementVersion();
        AddDomainEvent(new VendorUpdatedEvent(Id, nameof(Name)));
    }

    public void UpdateContactName(string? contactName)
    {
        var trimmedName = contactName?.Trim();

        // Blank or whitespace input clears the field. The length limit applies only to non-blank
        // values.
        if (string.IsNullOrWhiteSpace(trimmedName))
        {
            trimmedName = null;
        }
        else
        {
            Guard.MaxLength(trimmedName, 200);
        }

        // When both values are null, clearing an already empty contact changes nothing and raises
        // no event.
        if (ContactName == trimmedName) return;

        ContactName = trimmedName;
        IncrementVersion();
        AddDomainEvent(new VendorUpdatedEvent(Id, nameof(ContactName)));
    }

    public void UpdateEmail(string? email)
    {
        var trimmedEmail = email?.Trim();

        if (string.IsNullOrWhiteSpace(trimmedEmail))
        {
            trimmedEmail = null;
        }
        else
        {
            Guard.MaxLength(trimmedEmail, 255);
            // A malformed address throws DomainException before any state changes.
            ValidateEmailFormat(trimmedEmail);
        }

        if (Email == trimmedEmail) return;

        Email = trimmedEmail;
        IncrementVersion();
        AddDomainEvent(new VendorUpdatedEvent(Id, nameof(Email)));
    }

    public void UpdatePhone(string? phone)
    {
        var trimmedPhone = phone?.Trim();

        if (string.IsNullOrWhiteSpace(trimmedPhone))
        {
            trimmedPhone = null;
        }
        else
        {
            Guard.MaxLength(trimmedPhone, 50);
        }

        if (Phone == trimmedPhone) return;

        Phone = trimmedPhone;
        IncrementVersion();
        AddDomainEvent(new VendorUpdatedEvent(Id, nameof(Phone)));
    }

    public void UpdateWebsite(string? website)
    {
        var trimmedWebsite = website?.Trim();

        if (string.IsNullOrWhiteSpace(trimmedWebsite))
        {
            trimmedWebsite = null;
        }
        else
        {
            Guard.MaxLength(trimmedWebsite, 500);
        }

        if (Website == trimmedWebsite) return;

        Website = trimmedWebsite;
        // Unlike the contact fields, a website change raises no domain event.
        IncrementVersion();
    }

    public void UpdateAccountNumber(string? accountNumber)
    {
        var trimmed = accountNumber?.Trim();

        if (string.IsNullOrWhiteSpace(trimmed))
        {
            trimmed = null;
        }
        else
        {
            Guard.MaxLength(trimmed, 50);
        }

        if (AccountNumber == trimmed) return;

        AccountNumber = trimmed;
        IncrementVersion();
    }

    public void UpdateNotes(string? notes)
    {
        var trimmedNotes = notes?.Trim();

        if (string.IsNullOrWhiteSpace(trimmedNotes))
        {
            trimmedNotes = null;
        }
        else
        {
            Guard.MaxLength(trimmedNotes, 4000);
        }

        if (Notes == trimmedNotes) return;

        Notes = trimmedNotes;
        IncrementVersion();
    }

    public void SetAddress(Address? address)
    {
        // Relies on Address's equality operator. A null argument clears the address, and the event
        // then carries null.
        if (Address == address) return;

        Address = address;
        IncrementVersion();
        AddDomainEvent(new VendorAddressUpdatedEvent(Id, address));
    }

    public void Set1099Eligibility(bool is1099Eligible)
    {
        if (Is1099Eligible == is1099Eligible) return;

        Is1099Eligible = is1099Eligible;
        IncrementVersion();
        AddDomainEvent(new Vendor1099EligibilityChangedEvent(Id, is1099Eligible));
    }

    public void SetTaxId(TaxIdType? taxIdType, string? encryptedTaxId)
    {
        var trimmed = encryptedTaxId?.Trim();

        // A blank value means clear the tax ID. If no tax ID is on file, it returns without
        // bumping the version.
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            if (!HasTaxId)
                return;

            TaxIdType = null;
            EncryptedTaxId = null;
        }
        else
        {
            // A non-blank value requires a type. This branch does not compare against the stored
            // value, so setting the same tax ID again still bumps the version and raises the
            // event.
            Guard.Require(taxIdType.HasValue, "Tax ID type is required when setting Tax ID.");
            TaxIdType = taxIdType;
            EncryptedTaxId = trimmed;
        }

        IncrementVersion();
        // The flag tells listeners whether a tax ID remains on file after this change.
        AddDomainEvent(new VendorTaxIdUpdatedEvent(Id, HasTaxId));
    }

    public void ClearTaxId()
    {
        // Clearing when nothing is on file is a no-op, matching SetTaxId's blank-value path.
        if (!HasTaxId)
            return;

        TaxIdType = null;
        EncryptedTaxId = null;
        IncrementVersion();
        AddDomainEvent(new VendorTaxIdUpdatedEvent(Id, false));
    }

    public void SetDefaultCategory(CategoryId? categoryId)
    {
        // Nullable comparison: passing null when a category is set clears it, while null-to-null
        // does nothing.
        if (DefaultCategoryId == categoryId) return;

        DefaultCategoryId = categoryId;
        IncrementVersion();
    }

    public void SetDefaultPaymentMethod(PaymentMethod? paymentMethod)
    {
        if (DefaultPaymentMethod == paymentMethod) return;

        DefaultPaymentMethod = paymentMethod;
        IncrementVersion();
    }

    public void Deactivate()
    {
        if (!IsActive) return;

        IsActive = false;
        IncrementVersion();
        AddDomainEvent(new VendorDeactivatedEvent(Id, Name));
    }

    public void Reactivate()
    {
        if (IsActive) return;

        IsActive = true;
        IncrementVersion();
        AddDomainEvent(new VendorReactivatedEvent(Id, Name));
    }

    private static void ValidateEmailFormat(string email)
    {
        // This is a quick rejection when either an '@' or a '.' is missing.
        if (!email.Contains('@') || !email.Contains('.'))
            throw new DomainException($"Invalid email format: {email}");

        // More rigorous check
        var atIndex = email.IndexOf('@');
        var lastDotIndex = email.LastIndexOf('.');

        if (atIndex < 1 || lastDotIndex < atIndex + 2 || lastDotIndex >= email.Length - 1)
            throw new DomainException($"Invalid email format: {email}");
    }
}
