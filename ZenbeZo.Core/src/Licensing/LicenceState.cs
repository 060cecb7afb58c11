namespace ZenbeZo.Core.Licensing;

/// <summary>
/// Where this installation stands.
/// </summary>
public enum LicenceState
{
    /// <summary>
    /// Members run in the order the states are listed.
    /// </summary>
    NotSetUp,
    Trial,
    Active,
    Expiring,
    GracePeriod,
    ReadOnly,
    Invalid,
}
