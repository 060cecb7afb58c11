/*
 * Holds five fixed scheme-name strings so that code registering or comparing schemes shares one
 * constant each.
 */
namespace RennoRex.Authorization;

public static class AuthSchemes
{
    public const string School = "renvovex.desk";
    public const string Platform = "renvovex.console";
    public const string Parent = "renvovex.portal";
    public const string Group = "renvovex.group";
    public const string Assess = "renvovex.assess";
}
