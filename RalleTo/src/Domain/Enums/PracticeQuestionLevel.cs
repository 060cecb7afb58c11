namespace RalleTo.Domain.Enums;

/// <summary>
/// Basic level only — JHS1 to JHS3.
/// </summary>
public enum PracticeQuestionLevel
{
    /// <summary>
    /// Jhs1 is the zero value.
    /// </summary>
    Jhs1,
    Jhs2,
    Jhs3,
}
