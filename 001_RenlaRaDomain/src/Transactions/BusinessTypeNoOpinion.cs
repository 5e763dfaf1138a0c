namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Names the AI suggestions and rules use for "no business-type opinion". BusinessType has no such
/// member, so they read as Personal, its default (0): the business type a transaction has when
/// nobody set one.
/// </summary>
public static class BusinessTypeNoOpinion
{
    extension(BusinessType)
    {
        public static BusinessType None => default;
        public static BusinessType Unknown => default;
        public static BusinessType NotApplicable => default;
    }
}
