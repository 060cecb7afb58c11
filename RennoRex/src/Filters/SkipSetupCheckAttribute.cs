namespace RennoRex.Filters;

/// <summary>
/// Marks a controller or action as exempt from the 410 setup gate
/// (SchoolSetupFilter).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class SkipSetupCheckAttribute : Attribute
{
}
