/*
 * Holds the SchoolAdmin role name as a const string.
 */
namespace RalleTo.Domain.Constants;

public static class Roles
{
    public const string SchoolAdmin = "SchoolAdmin";
}
