/*
 * Looks up the student or staff illustration in the application's resources. Any other kind, no
 * current application, or a missing or non-image resource gives null.
 */
using System.Windows;
using System.Windows.Media;

namespace ZenbeZo.Desktop.Infrastructure;

public static class PersonIllustrations
{
    public static ImageSource? For(PersonKind kind) => kind switch
    {
        PersonKind.Student => Application.Current?.TryFindResource("StudentIllustration") as ImageSource,
        PersonKind.Staff => Application.Current?.TryFindResource("StaffIllustration") as ImageSource,
        _ => null,
    };
}
