namespace ZenbeZo.Core.Users;

/// <summary>
/// What a teacher has been given.
/// </summary>
public enum TeacherArea
{
    /// <summary>Type marks in for the assigned classes.</summary>
    Marks = 0,

    /// <summary>Register attendance.</summary>
    Attendance = 1,

    /// <summary>Read-only access to student remarks.</summary>
    RemarksRead = 2,

    /// <summary>Write remarks for the assigned students.</summary>
    RemarksWrite = 3,
}
