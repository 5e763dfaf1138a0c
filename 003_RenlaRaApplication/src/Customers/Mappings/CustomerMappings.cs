using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Mappings;

/// <summary>
/// Extension methods for mapping <see cref="Customer"/> entities to DTOs.
/// </summary>
public static class CustomerMappings
{
    /// <summary>
    /// Maps a <see cref="Customer"/> entity to a <see cref="CustomerDto"/>.
    /// </summary>
    /// <param name="customer">The customer entity to map.</param>
    /// <param name="totalRevenue">Optional: Total revenue for this customer (from AR queries).</param>
    /// <param name="outstandingBalance">Optional: Outstanding AR balance (from AR queries).</param>
    /// <param name="invoiceCount">Optional: Number of invoices for this customer (from AR queries).</param>
    /// <param name="lastInvoiceDate">Optional: Date of last invoice (from AR queries).</param>
    /// <param name="averageDaysToPay">Optional: Average days to pay (from AR queries).</param>
    /// <returns>A populated <see cref="CustomerDto"/>.</returns>
    public static CustomerDto ToDto(
        this Customer customer,
        decimal? totalRevenue = null,
        decimal? outstandingBalance = null,
        int? invoiceCount = null,
        DateOnly? lastInvoiceDate = null,
        int? averageDaysToPay = null)
    {
        // Receivables fields stay null unless the caller passes them in, so null means "not
        // supplied" rather than zero. The address mappings are null-conditional, so a customer
        // with no billing, shipping or effective shipping address gets null for that field instead
        // of a NullReferenceException.
        return new CustomerDto
        {
            Id = customer.Id.Value,
            Name = customer.Name,
            ContactName = customer.ContactName,
            Email = customer.Email,
            Phone = customer.Phone,
            BillingAddress = customer.BillingAddress?.ToDto(),
            ShippingAddress = customer.ShippingAddress?.ToDto(),
            ShippingAddressSameAsBilling = customer.ShippingAddressSameAsBilling,
            EffectiveShippingAddress = customer.EffectiveShippingAddress?.ToDto(),
            DefaultPaymentTerms = customer.DefaultPaymentTerms,
            PaymentTermsDisplayName = customer.DefaultPaymentTerms.ToDisplayString(),
            CustomPaymentTermsDays = customer.CustomPaymentTermsDays,
            EffectivePaymentTermsDays = customer.EffectivePaymentTermsDays,
            Notes = customer.Notes,
            IsActive = customer.IsActive,
            Website = customer.Website,
            AccountNumber = customer.AccountNumber,
            TaxId = customer.TaxId,
            DisplayName = customer.DisplayName,
            Summary = customer.Summary,
            CreatedAt = customer.CreatedAt,
            ModifiedAt = customer.ModifiedAt,
            // AR-related fields populated from invoice queries when available
            TotalRevenue = totalRevenue,
            OutstandingBalance = outstandingBalance,
            InvoiceCount = invoiceCount,
            LastInvoiceDate = lastInvoiceDate,
            AverageDaysToPay = averageDaysToPay
        };
    }

    /// <summary>
    /// Maps a <see cref="Customer"/> entity to a <see cref="CustomerListItemDto"/>.
    /// </summary>
    /// <param name="customer">The customer entity to map.</param>
    /// <param name="outstandingBalance">Optional: Outstanding AR balance (from AR queries). Defaults to 0.</param>
    /// <param name="lastInvoiceDate">Optional: Date of last invoice (from AR queries). Defaults to null.</param>
    /// <returns>A populated <see cref="CustomerListItemDto"/>.</returns>
    public static CustomerListItemDto ToListItemDto(
        this Customer customer,
        decimal outstandingBalance = 0,
        DateOnly? lastInvoiceDate = null)
    {
        // OutstandingBalance defaults to 0 rather than null, unlike ToDto, so a list item cannot
        // tell "no balance" from "balance not supplied". LastInvoiceDate stays null unless passed
        // in.
        return new CustomerListItemDto
        {
            Id = customer.Id.Value,
            Name = customer.Name,
            ContactName = customer.ContactName,
            Email = customer.Email,
            Phone = customer.Phone,
            IsActive = customer.IsActive,
            Summary = customer.Summary,
            OutstandingBalance = outstandingBalance,
            LastInvoiceDate = lastInvoiceDate,
            ModifiedAt = customer.ModifiedAt
        };
    }

    /// <summary>
    /// Maps a <see cref="Customer"/> entity to a <see cref="CustomerLookupDto"/>.
    /// </summary>
    /// <param name="customer">The customer entity to map.</param>
    /// <returns>A populated <see cref="CustomerLookupDto"/>.</returns>
    public static CustomerLookupDto ToLookupDto(this Customer customer)
    {
        // IsActive here is copied from the customer, so lookup items built with this method carry
        // the real status.
        return new CustomerLookupDto
        {
            Id = customer.Id.Value,
            Name = customer.Name,
            IsActive = customer.IsActive
        };
    }

    /// <summary>
    /// Maps an <see cref="Address"/> value object to an <see cref="AddressDto"/>.
    /// </summary>
    /// <param name="address">The address to map.</param>
    /// <returns>An <see cref="AddressDto"/> containing the address data and formatted strings.</returns>
    public static AddressDto ToDto(this Address address)
    {
        // Both formatted strings are computed once at mapping time from the same Address, so they
        // always match the individual fields in the same DTO. The address must not be null; the
        // customer mapping guards this with the null-conditional operator before calling.
        return new AddressDto
        {
            Line1 = address.Line1,
            Line2 = address.Line2,
            City = address.City,
            State = address.State,
            PostalCode = address.PostalCode,
            Country = address.Country,
            FormattedSingleLine = address.ToSingleLine(),
            FormattedMultiLine = address.ToMultiLine()
        };
    }
}
