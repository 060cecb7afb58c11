namespace RalleTo.Domain.Constants;

/// <summary>
/// Auth scheme names shared across API, application, and portal layers.
/// Domain-level constants avoid hard-coded string drift between token signers,
/// authorization filters, and handling keyed by scheme.
/// </summary>
public static class AuthSchemeNames
{
    /// <summary>Dedicated desk (school-staff) auth scheme.</summary>
    public const string School = "renvovex.desk";

    /// <summary>Dedicated Renvovex console (platform-admin) auth scheme.</summary>
    public const string Platform = "renvovex.console";

    /// <summary>Dedicated parent/guardian portal auth scheme.</summary>
    public const string Parent = "renvovex.portal";

    /// <summary>Dedicated schools-group console auth scheme.</summary>
    public const string Group = "renvovex.group";

    /// <summary>Dedicated Assess auth scheme.</summary>
    public const string Assess = "renvovex.assess";
}
