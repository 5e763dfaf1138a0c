/*
 * Configures AutoMapper to turn PayeeMaster domain entities into two payee DTO shapes. Typed
 * identifiers are unwrapped to raw Guids, and the business type enum is written as its name.
 */
using AutoMapper;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Payees.Mappings;

public class PayeeMappingProfile : Profile
{
    public PayeeMappingProfile()
    {
        // A missing DefaultCategoryId becomes a null Guid; the nullable cast lets the conditional
        // yield null. Category name and path are ignored, so mapping leaves them at the DTO
        // defaults.
        CreateMap<PayeeMaster, PayeeMasterDto>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.Id.Value))
            .ForMember(d => d.DefaultCategoryId, o => o.MapFrom(s => s.DefaultCategoryId != null ? (Guid?)s.DefaultCategoryId.Value : null))
            .ForMember(d => d.DefaultCategoryName, o => o.Ignore())
            .ForMember(d => d.DefaultCategoryFullPath, o => o.Ignore())
            .ForMember(d => d.DefaultBusinessType, o => o.MapFrom(s => s.DefaultBusinessType.ToString()));

        // Uses the same unwrapping as the master map, but this DTO has no full-path member to
        // ignore.
        CreateMap<PayeeMaster, PayeeSuggestionDto>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.Id.Value))
            .ForMember(d => d.DefaultCategoryId, o => o.MapFrom(s => s.DefaultCategoryId != null ? (Guid?)s.DefaultCategoryId.Value : null))
            .ForMember(d => d.DefaultCategoryName, o => o.Ignore())
            .ForMember(d => d.DefaultBusinessType, o => o.MapFrom(s => s.DefaultBusinessType.ToString()));
    }
}
