namespace RennoRex.Filters;

/// <summary>
/// Marks an admin action that must keep working on a locked school,
/// such as clearing a lock reason or recording a payment, else a school could
/// never be unlocked once frozen.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class AllowWhenLockedAttribute : System.Attribute
{
}
