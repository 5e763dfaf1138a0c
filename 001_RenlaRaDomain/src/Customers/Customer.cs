using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers.Events;
using RenlaRa.Domain.Exceptions;

namespace RenlaRa.Domain.Customers;

/// <summary>
/// Aggregate root representing a customer in the invoicing system.
/// </summary>
/// <remarks>
/// <para>
/// The Customer aggregate is the central entity for all customer-related operations.
/// It uses a denormalized (owned) address design since addresses have no independent
/// identity outside the customer context.
/// </para>
/// <para>
/// Per the lightweight aggregate design pattern:
/// </para>
/// <list type="bullet">
/// <item>Customer IS an aggregate root (has identity and lifecycle)</item>
/// <item>Address is an OWNED value object (no own table, stored inline)</item>
/// </list>
/// </remarks>
public class Customer : AggregateRoot<CustomerId>
{
    /// <summary>
    /// Gets the business display name of the customer/company.
    /// Required, max 200 characters.
    /// </summary>
    public string Name { get; private set; } = null!;

    /// <summary>
    /// Gets the contact person name (if different from the business name).
    /// </summary>
    public string? ContactName { get; private set; }

    /// <summary>
    /// Gets the primary email address.
    /// </summary>
    public string? Email { get; private set; }

    /// <summary>
    /// Gets the primary phone number (any format accepted).
    /// </summary>
    public string? Phone { get; private set; }

    /// <summary>
    /// Gets the billing/mailing address (owned by this aggregate).
    /// </summary>
    public Address? BillingAddress { get; private set; }

    /// <summary>
    /// Gets the shipping address (owned by this aggregate, may equal BillingAddress).
    /// </summary>
    public Address? ShippingAddress { get; private set; }

    /// <summary>
    /// Gets the default payment terms for this customer.
    /// </summary>
    public PaymentTerms DefaultPaymentTerms { get; private set; } = PaymentTerms.Net30;

    /// <summary>
    /// Gets the custom payment terms days (only used when DefaultPaymentTerms is Custom).
    /// </summary>
    public int? CustomPaymentTermsDays { get; private set; }

    /// <summary>
    /// Gets free-form notes about this customer (max 4000 characters).
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Gets whether this customer is active and can be invoiced.
    /// </summary>
    public bool IsActive { get; private set; } = true;

    /// <summary>
    /// Gets the customer website URL.
    /// </summary>
    public string? Website { get; private set; }

    /// <summary>
    /// Gets the customer account number in external systems (QuickBooks, etc.).
    /// </summary>
    public string? AccountNumber { get; private set; }

    /// <summary>
    /// Gets the customer's EIN or tax identification number.
    /// </summary>
    public string? TaxId { get; private set; }

    /// <summary>
    /// Gets whether shipping and billing addresses are the same.
    /// </summary>
    public bool ShippingAddressSameAsBilling { get; private set; } = true;

    /// <summary>
    /// Gets the effective payment terms in days (calculated).
    /// </summary>
    public int EffectivePaymentTermsDays =>
        DefaultPaymentTerms == PaymentTerms.Custom
            ? CustomPaymentTermsDays ?? DefaultPaymentTerms.ToDays()
            : DefaultPaymentTerms.ToDays();

    /// <summary>
    /// Gets the display name (for flat list views).
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(ContactName) || ContactName == Name
        ? Name
        : $"{Name} ({ContactName})";

    /// <summary>
    /// Gets the effective shipping address (falls back to billing if shipping is same).
    /// </summary>
    public Address? EffectiveShippingAddress =>
        ShippingAddressSameAsBilling ? BillingAddress : ShippingAddress;

    /// <summary>
    /// Gets a summary for display (contact + email/phone).
    /// </summary>
    public string Summary
    {
        get
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(ContactName))
                parts.Add(ContactName);
            if (!string.IsNullOrWhiteSpace(Email))
                parts.Add(Email);
            if (!string.IsNullOrWhiteSpace(Phone))
                parts.Add(Phone);

            // Contact name, email and phone appear in that fixed order, and blank values are
            // skipped.
            return parts.Count > 0 ? string.Join(" • ", parts) : "No contact info";
        }
    }

    /// <summary>
    /// Private parameterless constructor for EF Core.
    /// </summary>
    private Customer() { }

    /// <summary>
    /// Initializes a new instance of the Customer aggregate.
    /// </summary>
    /// <param name="id">The unique identifier for this customer.</param>
    /// <param name="name">The business display name (required).</param>
    private Customer(CustomerId id, string name)
        : base(id)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 200, nameof(name));

        Name = name.Trim();
        // The single-argument Create keeps this event. The four-argument Create replaces it so the
        // event can include the email.
        AddDomainEvent(new CustomerCreatedEvent(Id, Name, null));
    }

    /// <summary>
    /// Creates a new customer with just a name.
    /// </summary>
    /// <param name="name">The display name.</param>
    /// <returns>A new Customer instance.</returns>
    public static Customer Create(string name)
    {
        return new Customer(CustomerId.New(), name);
    }

    /// <summary>
    /// Creates a new customer with name and basic contact info.
    /// </summary>
    /// <param name="name">The display name.</param>
    /// <param name="contactName">Contact person name.</param>
    /// <param name="email">Email address.</param>
    /// <param name="phone">Phone number.</param>
    /// <returns>A new Customer instance.</returns>
    public static Customer Create(
        string name,
        string? contactName,
        string? email,
        string? phone)
    {
        var customer = new Customer(CustomerId.New(), name);

        if (!string.IsNullOrWhiteSpace(contactName))
            customer.UpdateContactName(contactName);

        if (!string.IsNullOrWhiteSpace(email))
            customer.UpdateEmail(email);

        if (!string.IsNullOrWhiteSpace(phone))
            customer.UpdatePhone(phone);

        // The helper updates above each raise CustomerUpdatedEvent. Those events are dropped so
        // that a new customer announces only one created event, and that event carries the email.
        customer.ClearDomainEvents();
        customer.AddDomainEvent(new CustomerCreatedEvent(customer.Id, customer.Name, email));

        return customer;
    }

    /// <summary>
    /// Updates the business name of the customer.
    /// </summary>
    /// <param name="name">The new name.</param>
    /// <exception cref="DomainException">Thrown when name is empty.</exception>
    public void UpdateName(string name)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 200, nameof(name));

        var trimmed = name.Trim();
        // If the trimmed name is unchanged, the method returns early with no version increment or
        // event. Resending a name with extra spaces is therefore not a change.
        if (Name == trimmed) return;

        Name = trimmed;
        IncrementVersion();
        AddDomainEvent(new CustomerUpdatedEvent(Id, nameof(Name)));
    }

    /// <summary>
    /// Updates the contact name (for individuals or representatives).
    /// </summary>
    /// <param name="contactName">The new contact name (null to clear).</param>
    public void UpdateContactName(string? contactName)
    {
        var trimmed = contactName?.Trim();
        // An empty or whitespace-only value clears the field to null, so null and blank mean the
        // same thing. The same pattern holds for the other optional text fields.
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 200, "trimmedName");

        if (ContactName == trimmed) return;

        ContactName = trimmed;
        IncrementVersion();
        AddDomainEvent(new CustomerUpdatedEvent(Id, nameof(ContactName)));
    }

    /// <summary>
    /// Updates the email address.
    /// </summary>
    /// <param name="email">The new email (null to clear).</param>
    public void UpdateEmail(string? email)
    {
        var trimmed = email?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
        {
            Guard.MaxLength(trimmed, 255, "trimmedEmail");
            // The format check runs only on a non-empty value. Clearing the email never throws.
            ValidateEmailFormat(trimmed);
        }

        if (Email == trimmed) return;

        Email = trimmed;
        IncrementVersion();
        AddDomainEvent(new CustomerUpdatedEvent(Id, nameof(Email)));
    }

    /// <summary>
    /// Updates the phone number.
    /// </summary>
    /// <param name="phone">The new phone number (null to clear).</param>
    public void UpdatePhone(string? phone)
    {
        var trimmed = phone?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 50, "trimmedPhone");

        if (Phone == trimmed) return;

        Phone = trimmed;
        IncrementVersion();
        AddDomainEvent(new CustomerUpdatedEvent(Id, nameof(Phone)));
    }

    /// <summary>
    /// Updates the website URL.
    /// </summary>
    /// <param name="website">The new website (null to clear).</param>
    public void UpdateWebsite(string? website)
    {
        var trimmed = website?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 500, "trimmedWebsite");

        if (Website == trimmed) return;

        // Website, account number, tax id and notes bump the version but raise no event, so event
        // handlers never hear about these changes.
        Website = trimmed;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the external account number.
    /// </summary>
    /// <param name="accountNumber">The account number (null to clear).</param>
    public void UpdateAccountNumber(string? accountNumber)
    {
        var trimmed = accountNumber?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 50, nameof(trimmed));

        if (AccountNumber == trimmed) return;

        AccountNumber = trimmed;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the tax ID (EIN).
    /// </summary>
    /// <param name="taxId">The tax ID (null to clear).</param>
    public void UpdateTaxId(string? taxId)
    {
        var trimmed = taxId?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 50, nameof(trimmed));

        if (TaxId == trimmed) return;

        TaxId = trimmed;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the notes field.
    /// </summary>
    /// <param name="notes">The notes (null to clear).</param>
    public void UpdateNotes(string? notes)
    {
        var trimmed = notes?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 4000, "trimmedNotes");

        if (Notes == trimmed) return;

        Notes = trimmed;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the billing address.
    /// </summary>
    /// <param name="address">The new billing address.</param>
    public void SetBillingAddress(Address? address)
    {
        // Address is a record, so this compares values. Assigning an equal address is a no-op.
        if (BillingAddress == address) return;

        BillingAddress = address;
        IncrementVersion();
        AddDomainEvent(new CustomerBillingAddressUpdatedEvent(Id, address));
    }

    /// <summary>
    /// Sets the shipping address.
    /// </summary>
    /// <param name="address">The new shipping address (null if same as billing).</param>
    public void SetShippingAddress(Address? address)
    {
        // If the address is equal but the flag is set, the method returns here and the flag stays
        // set. To switch the flag off, call SetShippingAddressSameAsBilling(false).
        if (ShippingAddress == address) return;

        ShippingAddress = address;
        // Passing null returns shipping to same-as-billing. Passing any address turns the flag
        // off.
        ShippingAddressSameAsBilling = address == null;

        IncrementVersion();
        AddDomainEvent(new CustomerShippingAddressUpdatedEvent(Id, address));
    }

    /// <summary>
    /// Sets whether shipping address equals billing address.
    /// </summary>
    /// <param name="sameAsBilling">True if shipping = billing.</param>
    public void SetShippingAddressSameAsBilling(bool sameAsBilling)
    {
        if (ShippingAddressSameAsBilling == sameAsBilling) return;

        ShippingAddressSameAsBilling = sameAsBilling;

        // Clear shipping address if setting same as billing
        if (sameAsBilling)
            ShippingAddress = null;

        IncrementVersion();
    }

    /// <summary>
    /// Sets the default payment terms.
    /// </summary>
    /// <param name="terms">The payment terms.</param>
    /// <param name="customDays">Custom days (required when Custom terms selected).</param>
    /// <exception cref="DomainException">Thrown when Custom terms require customDays.</exception>
    public void SetDefaultPaymentTerms(PaymentTerms terms, int? customDays = null)
    {
        if (terms == PaymentTerms.Custom)
        {
            // Zero custom days is allowed and gives the same due days as DueOnReceipt.
            Guard.Require(
                customDays.HasValue && customDays.Value >= 0,
                "Custom payment terms must specify non-negative days.");
        }

        // For non-Custom terms, a stray customDays makes this comparison differ, because the
        // stored value is null. That causes a version bump and an event even though the stored
        // values end up the same.
        if (DefaultPaymentTerms == terms && CustomPaymentTermsDays == customDays)
            return;

        DefaultPaymentTerms = terms;
        // Custom days are kept only for Custom terms. This keeps EffectivePaymentTermsDays based
        // on the enum alone in every other case.
        CustomPaymentTermsDays = terms == PaymentTerms.Custom ? customDays : null;
        IncrementVersion();
        // The event carries customDays as passed, even when the terms are not Custom.
        AddDomainEvent(new CustomerPaymentTermsChangedEvent(Id, terms, customDays));
    }

    /// <summary>
    /// Marks this customer as inactive (soft delete / deactivate).
    /// </summary>
    /// <remarks>
    /// Inactive customers cannot receive new invoices but their existing
    /// invoices remain valid and editable.
    /// </remarks>
    public void Deactivate()
    {
        if (!IsActive) return;

        // The early return keeps Deactivate idempotent, so repeated calls raise no duplicate
        // events or version bumps. Reactivate follows the same rule.
        IsActive = false;
        IncrementVersion();
        AddDomainEvent(new CustomerDeactivatedEvent(Id, Name));
    }

    /// <summary>
    /// Reactivates an inactive customer.
    /// </summary>
    public void Reactivate()
    {
        if (IsActive) return;

        IsActive = true;
        IncrementVersion();
        AddDomainEvent(new CustomerReactivatedEvent(Id, Name));
    }

    /// <summary>
    /// Validates basic email format.
    /// </summary>
    private static void ValidateEmailFormat(string email)
    {
        if (!email.Contains('@') || !email.Contains('.'))
            throw new DomainException($"Invalid email format: {email}");

        var atIndex = email.IndexOf('@');
        var dotIndex = email.LastIndexOf('.');

        if (atIndex < 1 || dotIndex < atIndex + 2 || dotIndex >= email.Length - 1)
            throw new DomainException($"Invalid email format: {email}");
    }
}
