namespace RalleTo.Domain.Enums;

/// <summary>
/// Data categories a school admin can export.
/// </summary>
[Flags]
public enum ExportCategory
{
    /// <summary>
    /// Flag values can be combined; None must stay zero, and each new category needs the next
    /// unused bit, for example 1 &lt;&lt; 9 after Census.
    /// </summary>
    None               = 0,
    Students           = 1 << 0,
    ArchivedStudents   = 1 << 1,
    Staff              = 1 << 2,
    Remarks            = 1 << 3,
    Assessments        = 1 << 4,
    Subjects           = 1 << 5,
    Classes            = 1 << 6,
    Billing            = 1 << 7,
    Census             = 1 << 8,
}
