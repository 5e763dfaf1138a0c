/*
 * Registers AutoMapper maps that turn the Account domain entity into two flat DTOs: a detailed
 * view and a lighter summary. Value objects are unwrapped to primitives (identifier values, money
 * amounts, currency codes), enums become their names as strings, and optional references are
 * null-checked so a missing one maps to null. Both maps take the currency code from
 * CurrentBalance, so opening and current amounts are assumed to share one currency.
 */
using System;
using AutoMapper;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Mappings;

public class AccountMappingProfile : Profile
{
    /// <summary>
    /// The maps are declared in the constructor, so they exist once the profile is added to an
    /// AutoMapper configuration.
    /// </summary>
    public AccountMappingProfile()
    {
        // Detail map: encrypted username and password strings pass through unchanged, without
        // decrypting. BusinessId is cast to Guid? so both branches of the conditional share a
        // nullable type, and an account without a business yields null instead of an empty Guid.
        CreateMap<Account, AccountDto>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.Id.Value))
            .ForMember(d => d.CurrentBalance, o => o.MapFrom(s => s.CurrentBalance.Amount))
            .ForMember(d => d.CurrencyCode, o => o.MapFrom(s => s.CurrentBalance.Currency.Code))
            .ForMember(d => d.OpeningBalance, o => o.MapFrom(s => s.OpeningBalance.Amount))
            .ForMember(d => d.AccountType, o => o.MapFrom(s => s.AccountType.ToString()))
            .ForMember(d => d.FinancialClass, o => o.MapFrom(s => s.FinancialClass.ToString()))
            .ForMember(d => d.Status, o => o.MapFrom(s => s.Status.ToString()))
            .ForMember(d => d.UsageType, o => o.MapFrom(s => s.UsageType.ToString()))
            .ForMember(d => d.InstitutionName, o => o.MapFrom(s => s.Institution != null ? s.Institution.Name : null))
            .ForMember(d => d.AccountNumberMasked, o => o.MapFrom(s => s.AccountNumber != null ? s.AccountNumber.MaskedNumber : null))
            .ForMember(d => d.BusinessId, o => o.MapFrom(s => s.BusinessId != null ? s.BusinessId.Value : (Guid?)null))
            .ForMember(d => d.TypeSpecificDataJson, o => o.MapFrom(s => s.TypeSpecificDataJson))
            .ForMember(d => d.AccountUrl, o => o.MapFrom(s => s.AccountUrl))
            .ForMember(d => d.UserNameEncrypted, o => o.MapFrom(s => s.UserNameEncrypted))
            .ForMember(d => d.PasswordEncrypted, o => o.MapFrom(s => s.PasswordEncrypted))
            .ForMember(d => d.StatementDownloadFolder, o => o.MapFrom(s => s.StatementDownloadFolder))
            .ForMember(d => d.LastStatementFileName, o => o.MapFrom(s => s.LastStatementFileName));

        // Summary map: this map exposes no encrypted credential values, only flags. HasCredentials
        // is true when either stored string is non-empty; for example, an empty username with a
        // non-empty password still gives true. HasBankConnection is true whenever BankConnectionId
        // is set, whatever its value.
        CreateMap<Account, AccountSummaryDto>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.Id.Value))
            .ForMember(d => d.CurrentBalance, o => o.MapFrom(s => s.CurrentBalance.Amount))
            .ForMember(d => d.OpeningBalance, o => o.MapFrom(s => s.OpeningBalance.Amount))
            .ForMember(d => d.CurrencyCode, o => o.MapFrom(s => s.CurrentBalance.Currency.Code))
            .ForMember(d => d.AccountType, o => o.MapFrom(s => s.AccountType.ToString()))
            .ForMember(d => d.FinancialClass, o => o.MapFrom(s => s.FinancialClass.ToString()))
            .ForMember(d => d.Status, o => o.MapFrom(s => s.Status.ToString()))
            .ForMember(d => d.ShowInBanking, o => o.MapFrom(s => s.ShowInBanking))
            .ForMember(d => d.InstitutionName, o => o.MapFrom(s => s.Institution != null ? s.Institution.Name : null))
            .ForMember(d => d.AccountNumberMasked, o => o.MapFrom(s => s.AccountNumber != null ? s.AccountNumber.MaskedNumber : null))
            .ForMember(d => d.Notes, o => o.MapFrom(s => s.Notes))
            .ForMember(d => d.UsageType, o => o.MapFrom(s => s.UsageType.ToString()))
            .ForMember(d => d.IncludeInNetWorth, o => o.MapFrom(s => s.IncludeInNetWorth))
            .ForMember(d => d.NegateStatementAmounts, o => o.MapFrom(s => s.NegateStatementAmounts))
            .ForMember(d => d.HasCredentials, o => o.MapFrom(s => !string.IsNullOrEmpty(s.UserNameEncrypted) || !string.IsNullOrEmpty(s.PasswordEncrypted)))
            .ForMember(d => d.LastSyncDate, o => o.MapFrom(s => s.LastSyncDate))
            .ForMember(d => d.HasBankConnection, o => o.MapFrom(s => s.BankConnectionId != null))
            .ForMember(d => d.AccountUrl, o => o.MapFrom(s => s.AccountUrl));
    }
}
