/*
 * Turns an ExportCategory flag combination into display labels. Both methods filter one fixed
 * table, so results always come out in the table's order.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.SchoolDataExports;

/// <summary>
/// Human-readable labels for <see cref="ExportCategory"/> flags.
/// </summary>
public static class ExportCategoryNames
{
    /// <summary>
    /// This array order, not the flag values, sets the output order; a flag not listed here never
    /// appears in either result.
    /// </summary>
    private static readonly (ExportCategory Flag, string Name)[] Ordered =
    [
        (ExportCategory.Students, "Students"),
        (ExportCategory.ArchivedStudents, "Archived Students"),
        (ExportCategory.Staff, "Staff"),
        (ExportCategory.Remarks, "Remarks"),
        (ExportCategory.Assessments, "Assessments"),
        (ExportCategory.Subjects, "Subjects"),
        (ExportCategory.Classes, "Classes"),
        (ExportCategory.Billing, "Billing"),
        (ExportCategory.Census, "GES Census"),
    ];

    /// <summary>
    /// For example, Students | Census gives ["Students", "GES Census"].
    /// </summary>
    public static List<string> Describe(ExportCategory categories)
        => Ordered.Where(o => categories.HasFlag(o.Flag)).Select(o => o.Name).ToList();

    /// <summary>
    /// Same filter as Describe, but each flag is kept beside its label.
    /// </summary>
    public static List<(ExportCategory Flag, string Name)> Selected(ExportCategory categories)
        => Ordered.Where(o => categories.HasFlag(o.Flag)).ToList();
}
