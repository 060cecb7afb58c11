namespace RalleTo.Application.Assess;

/// <summary>
/// Where a school stands on the Assess AI feature.
/// </summary>
public enum AssessAccessLevel
{
    /// <summary>Within the included allowance.</summary>
    Full,

    /// <summary>
    /// Past the allowance with no usable pack credits.
    /// </summary>
    Grace,

    /// <summary>Past the allowance but holding pack credits.</summary>
    Pack,

    /// <summary>
    /// No access to the AI feature.
    /// </summary>
    Locked
}
