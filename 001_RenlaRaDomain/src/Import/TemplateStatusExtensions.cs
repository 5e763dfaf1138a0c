/*
 * Mirrors the status guards of BankStatementTemplate's lifecycle methods, so callers can test a
 * transition before calling the method that enforces it.
 */
namespace RenlaRa.Domain.Import;

public static class TemplateStatusExtensions
{
    public static bool CanMarkForTesting(this TemplateStatus status) =>
        status == TemplateStatus.Draft;

    public static bool CanApprove(this TemplateStatus status) =>
        status == TemplateStatus.Testing;

    public static bool CanPublish(this TemplateStatus status) =>
        status == TemplateStatus.Approved;

    public static bool CanDeprecate(this TemplateStatus status) =>
        status != TemplateStatus.Deprecated;
}
