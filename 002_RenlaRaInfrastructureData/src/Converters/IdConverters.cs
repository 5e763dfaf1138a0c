/*
 * Declares a named, sealed EF Core value converter for each listed id type. Each one adds nothing
 * to GuidIdConverter, which stores the id as its Value Guid and rebuilds the id through the type's
 * public Guid constructor. A configuration can therefore name a concrete class in HasConversion.
 * The usings only bring the id types into scope. ConfigureConventions already maps each concrete
 * GuidStronglyTypedId in the domain assembly, so a new id type needs a line here only where a
 * configuration names its converter.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Investments;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.RealEstate;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Settings;
using RenlaRa.Domain.Subscriptions;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Infrastructure.Data.Converters;

// Named converters for the id types the entity configurations convert explicitly.

public sealed class AccountIdConverter : GuidIdConverter<AccountId> { }
/// <summary>
/// The GuidStronglyTypedId constraint makes a non-id type a compile error. An id type without a
/// public Guid constructor fails only at run time, when GuidIdConverter's static field is first
/// initialised: the InvalidOperationException comes wrapped in a type initialisation error.
/// </summary>
public sealed class BusinessIdConverter : GuidIdConverter<BusinessId> { }
public sealed class AmazonOrderIdConverter : GuidIdConverter<AmazonOrderId> { }
public sealed class LinkedBankAccountIdConverter : GuidIdConverter<LinkedBankAccountId> { }
public sealed class PendingBankTransactionIdConverter : GuidIdConverter<PendingBankTransactionId> { }
public sealed class CustomerIdConverter : GuidIdConverter<CustomerId> { }
public sealed class HoldingIdConverter : GuidIdConverter<HoldingId> { }
public sealed class PriceHistoryIdConverter : GuidIdConverter<PriceHistoryId> { }
public sealed class SecurityIdConverter : GuidIdConverter<SecurityId> { }
public sealed class WalletConnectionIdConverter : GuidIdConverter<WalletConnectionId> { }
public sealed class InvoiceIdConverter : GuidIdConverter<InvoiceId> { }
public sealed class RecurringInvoiceIdConverter : GuidIdConverter<RecurringInvoiceId> { }
public sealed class RecurringInvoiceLineItemIdConverter : GuidIdConverter<RecurringInvoiceLineItemId> { }
public sealed class ScheduledInvoiceSendIdConverter : GuidIdConverter<ScheduledInvoiceSendId> { }
public sealed class FeeMappingIdConverter : GuidIdConverter<FeeMappingId> { }
public sealed class MarketplaceAccountIdConverter : GuidIdConverter<MarketplaceAccountId> { }
public sealed class MarketplaceProductCostIdConverter : GuidIdConverter<MarketplaceProductCostId> { }
public sealed class SettlementIdConverter : GuidIdConverter<SettlementId> { }
public sealed class SettlementLineIdConverter : GuidIdConverter<SettlementLineId> { }
public sealed class PropertyValuationIdConverter : GuidIdConverter<PropertyValuationId> { }
public sealed class ServiceIdConverter : GuidIdConverter<ServiceId> { }
public sealed class InstanceSecretMetaIdConverter : GuidIdConverter<InstanceSecretMetaId> { }
public sealed class InstanceSettingIdConverter : GuidIdConverter<InstanceSettingId> { }
public sealed class DetectedSubscriptionIdConverter : GuidIdConverter<DetectedSubscriptionId> { }
public sealed class CategoryIdConverter : GuidIdConverter<CategoryId> { }
public sealed class DuplicateResolutionIdConverter : GuidIdConverter<DuplicateResolutionId> { }
public sealed class PayeeIdConverter : GuidIdConverter<PayeeId> { }
public sealed class PayeePatternIdConverter : GuidIdConverter<PayeePatternId> { }
public sealed class RecategorizationRunIdConverter : GuidIdConverter<RecategorizationRunId> { }
public sealed class RecurringTransactionIdConverter : GuidIdConverter<RecurringTransactionId> { }
public sealed class TagIdConverter : GuidIdConverter<TagId> { }
public sealed class TransactionIdConverter : GuidIdConverter<TransactionId> { }
/// <summary>
/// The class name differs from its id type. A configuration that uses TransactionSplitIdConverter
/// gets the SplitId conversion.
/// </summary>
public sealed class TransactionSplitIdConverter : GuidIdConverter<SplitId> { }
/// <summary>
/// The Guid-to-id expression is built once for each closed generic type, so every VendorIdConverter
/// instance shares it.
/// </summary>
public sealed class VendorIdConverter : GuidIdConverter<VendorId> { }
