/*
 * Exercises the access rules: the guard that keeps at least one active Owner, what a user holding
 * users.manage may grant or change, the single-key permission check, and how teaching assignments
 * limit a teacher to classes, subjects and areas. The first two tests run LiteUserService against
 * a freshly set-up store whose only user is the first-run Owner. The last two are direct calls on
 * inputs built in the test.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using ZenbeZo.Core.Access;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Users;

namespace ZenbeZo.Core.Tests;

public class AccessTests
{
    /// <summary>
    /// One shared timestamp, passed as the current time to every service call in this class.
    /// </summary>
    private static readonly DateTimeOffset Now = DateTimeOffset.UtcNow;

    [Fact]
    public async Task The_last_active_Owner_cannot_be_switched_off()
    {
        using var store = await new LiteStore().SetUpAsync();
        await using var db = store.Open();
        // A low password iteration count keeps hashing quick in tests.
        var users = new LiteUserService(passwordIterations: 1000);
        // After setup the store should hold only the Owner, and SingleAsync fails the test if it
        // holds anything else.
        var owner = await db.SchoolUsers.SingleAsync();

        var second = (await users.CreateAsync(db, owner, new CreateUserRequest("Kofi Mensah", "kofi", "Owner"), Now)).Data!;
        // Switching off the second Owner succeeds because the first Owner stays active.
        Assert.True((await users.SetActiveAsync(db, owner, second.User.Id, false, Now)).Succeeded);

        // The caller is now the last active Owner, so switching themselves off is refused.
        var self = await users.SetActiveAsync(db, owner, owner.Id, false, Now);
        Assert.False(self.Succeeded);
        Assert.Equal(1, (await users.SecurityStatusAsync(db)).ActiveOwners);
        // The audit check still passes after one accepted change and one refused change.
        Assert.True((await users.SecurityStatusAsync(db)).AuditIntact);
    }

    [Fact]
    public async Task A_manager_hands_on_only_what_they_hold_and_never_touches_an_Owner()
    {
        using var store = await new LiteStore().SetUpAsync();
        await using var db = store.Open();
        var users = new LiteUserService(passwordIterations: 1000);
        var owner = await db.SchoolUsers.SingleAsync();
        // The Bursar gets users.manage as an extra key on top of the role's own keys, which lets
        // them manage users.
        var created = await users.CreateAsync(db, owner, new CreateUserRequest("Esi Bursar", "esi", "Bursar", ExtraKeys: ["users.manage"]), Now);
        var bursar = await db.SchoolUsers.SingleAsync(u => u.Id == created.Data!.User.Id);

        // A Bursar may make another Bursar because they hold all of that role's keys. A
        // Storekeeper needs keys they lack. Passing users.manage on to someone else is kept for an
        // Owner.
        Assert.True((await users.CreateAsync(db, bursar, new CreateUserRequest("Yaw Cashier", "yaw", "Bursar"), Now)).Succeeded);
        Assert.Contains("permissions you have yourself", (await users.CreateAsync(db, bursar, new CreateUserRequest("Abena Store", "abena", "Storekeeper"), Now)).Errors[0]);
        Assert.Contains("Only an Owner", (await users.CreateAsync(db, bursar, new CreateUserRequest("Kwame", "kwame", "Bursar", ExtraKeys: ["users.manage"]), Now)).Errors[0]);
        // A non-Owner manager can change neither an Owner's account nor their own permissions.
        Assert.Equal("Only an Owner can change an Owner.", (await users.SetActiveAsync(db, bursar, owner.Id, false, Now)).Errors[0]);
        Assert.Equal("You cannot change your own permissions.",
            (await users.UpdateAsync(db, bursar, bursar.Id, new UpdateUserRequest(Permissions: ["fees.view"]), Now)).Errors[0]);
    }

    /// <summary>
    /// An active SchoolAdmin passes any key, even an unknown one. An inactive user passes none. A
    /// Member passes only a key they hold that is also known, so a held made.up key still fails.
    /// </summary>
    [Theory]
    [InlineData(SchoolUserRole.SchoolAdmin, true, "", "anything.at.all", true)]
    [InlineData(SchoolUserRole.SchoolAdmin, false, "", "fees.view", false)]
    [InlineData(SchoolUserRole.Member, true, "fees.view", "fees.view", true)]
    [InlineData(SchoolUserRole.Member, true, "fees.view", "fees.manage", false)]
    [InlineData(SchoolUserRole.Member, true, "made.up", "made.up", false)]
    [InlineData(SchoolUserRole.Member, false, "fees.view", "fees.view", false)]
    public void Permission_checks(SchoolUserRole role, bool active, string held, string key, bool expected)
    {
        // An empty held string means the user has no permissions at all.
        var user = new SchoolUser
        {
            SchoolId = Guid.NewGuid(), Email = "x@lite.local", PasswordHash = "", Name = "X",
            Role = role, IsActive = active, Permissions = held.Length == 0 ? [] : [held],
        };

        Assert.Equal(expected, LitePermissionChecker.Has(user, key));
    }

    /// <summary>
    /// Class teacher of A covers every area there. Subject teacher of Maths in B allows Marks for
    /// Maths and RemarksRead in B, but not Attendance, RemarksWrite or another subject. Class C has
    /// no assignment, so nothing is allowed there.
    /// </summary>
    [Theory]
    [InlineData(TeacherArea.Attendance, "A", null, true)]
    [InlineData(TeacherArea.Attendance, "B", null, false)]
    [InlineData(TeacherArea.RemarksWrite, "A", null, true)]
    [InlineData(TeacherArea.RemarksWrite, "B", null, false)]
    [InlineData(TeacherArea.RemarksRead, "B", null, true)]
    [InlineData(TeacherArea.Marks, "A", "Maths", true)]
    [InlineData(TeacherArea.Marks, "B", "Maths", true)]
    [InlineData(TeacherArea.Marks, "B", "English", false)]
    [InlineData(TeacherArea.Marks, "C", "Maths", false)]
    public void A_teacher_is_held_to_their_classes_subjects_and_areas(TeacherArea area, string className, string? subject, bool expected)
    {
        // Ids are derived from the name, so the same class or subject name gives the same Guid in
        // the assignment list and in the query.
        Guid Id(string name) => new(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(name)));
        // Class teacher of A for every subject; subject teacher of Maths in B.
        IReadOnlyList<LiteTeacherAssignment> mine =
        [
            new() { Kind = LiteTeacherAssignment.ClassTeacher, ClassRoomId = Id("A"), AllSubjects = true },
            new() { Kind = LiteTeacherAssignment.SubjectTeacher, ClassRoomId = Id("B"), SubjectId = Id("Maths") },
        ];

        Assert.Equal(expected, TeacherScope.Allows(mine, area, Id(className), subject is null ? null : Id(subject)));
    }
}
