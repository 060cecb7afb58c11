/*
 * User is value 0 and the default; Assistant is 1.
 */
namespace RalleTo.Domain.Enums;

public enum ChatMessageRole
{
    User,
    Assistant
}
