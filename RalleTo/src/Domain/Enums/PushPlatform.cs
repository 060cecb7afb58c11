/*
 * The explicit values 0 to 2 keep each platform's number fixed if the members are reordered.
 */
namespace RalleTo.Domain.Enums;

public enum PushPlatform
{
    Android = 0,
    iOS = 1,
    Web = 2,
}
