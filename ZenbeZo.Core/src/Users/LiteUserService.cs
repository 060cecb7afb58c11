/*
 * Manages staff accounts for a single school: listing them, creating them with a one-time
 * temporary password, and editing names, contact details, permission sets and teaching
 * assignments. It also switches accounts on or off and resets or changes passwords. Each account
 * is a LiteUser row, which holds sign-in state (username key, lockout, must-change flag, template
 * label), joined to a SchoolUser row, which holds identity, role and permissions. Each mutating
 * method checks the actor, validates all input, edits tracked entities, appends an AuditChain
 * entry and saves once, so a failed check writes nothing. Methods acting on another account go
 * through LoadTargetAsync, which requires users.manage and keeps non-Owners away from Owners.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using ZenbeZo.Core.Access;
using ZenbeZo.Core.Audit;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Security;
using ZenbeZo.Core.Setup;

namespace ZenbeZo.Core.Users;

/// <summary>Creating staff and setting what they may do (Lite Plan, sections 5 and 6).</summary>
public sealed class LiteUserService
{
    /// <summary>
    /// Characters for temporary passwords. Upper and lower case I, L and O are left out, as are the
    /// digits 0 and 1.
    /// </summary>
    private const string TemporaryAlphabet = "ABCDEFGHJKMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789";

    /// <summary>
    /// Suffix of the placeholder email given to accounts without a real one, built as the username
    /// key plus this suffix. Summarize hides any email that ends in it.
    /// </summary>
    private const string LocalEmailDomain = "@lite.local";

    /// <summary>
    /// Used only by SecurityStatusAsync to flag whether enough active Owners exist. SetActiveAsync
    /// itself refuses only to leave zero active Owners.
    /// </summary>
    private const int MinimumOwners = 2;

    /// <summary>
    /// Lower bound for a self-chosen password in ChangeOwnPasswordAsync. The upper bound there is
    /// 200 characters.
    /// </summary>
    private const int MinimumLocalPasswordLength = 8;

    /// <summary>
    /// Permission the actor must hold to manage others. It is checked in CreateAsync and in
    /// LoadTargetAsync.
    /// </summary>
    private const string UsersManage = "users.manage";

    /// <summary>
    /// One of the only two assignment kinds SetAssignmentsAsync accepts. It is stored as-is in
    /// LiteTeacherAssignment.Kind.
    /// </summary>
    private const string ClassTeacher = "ClassTeacher";

    /// <summary>
    /// The other accepted assignment kind. A row of this kind must always name a subject.
    /// </summary>
    private const string SubjectTeacher = "SubjectTeacher";

    /// <summary>
    /// Work factor passed to PasswordHasher.Hash whenever a password is set, in CreateAsync,
    /// ResetPasswordAsync and ChangeOwnPasswordAsync.
    /// </summary>
    private readonly int _passwordIterations;

    /// <summary>
    /// Takes the hashing work factor, which is 600000 when the caller gives none. It only affects
    /// new hashes, since Verify is called without it.
    /// </summary>
    public LiteUserService(int passwordIterations = 600000)
    {
        _passwordIterations = passwordIterations;
    }

    /// <summary>The permissions that only an Owner can hand out - the people who run the
    /// system. No other access may be given without one of them held by the person
    /// doing the giving.</summary>
    public static readonly IReadOnlyList<string> OwnerOnlyKeys = new[]
    {
        "users.manage", "security.manage", "data.restore", "data.export",
    };

    /// <summary>
    /// An Owner is any user with the SchoolAdmin role.
    /// </summary>
    private static bool IsOwner(SchoolUser u) => u.Role == SchoolUserRole.SchoolAdmin;

    /// <summary>A temporary password for a new account or a reset. It is seen once.</summary>
    public static string NewTemporaryPassword()
    {
        // Fills 12 characters in a stack buffer, each drawn independently and uniformly from
        // TemporaryAlphabet by the cryptographic RandomNumberGenerator. Callers store only the
        // hash and pass the plain text back once.
        Span<char> buffer = stackalloc char[12];
        for (var i = 0; i < buffer.Length; i++)
        {
            buffer[i] = TemporaryAlphabet[System.Security.Cryptography.RandomNumberGenerator.GetInt32(TemporaryAlphabet.Length)];
        }

        return new string(buffer);
    }

    /// <summary>
    /// Returns every account, Owners included, ordered by the normalized username key. The read is
    /// untracked, so these summaries cannot carry edits back, and now only decides LockedNow.
    /// </summary>
    public async Task<IReadOnlyList<UserSummary>> ListAsync(LiteDbContext db, DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        var accounts = await db.LiteUsers.AsNoTracking()
            .Include(u => u.SchoolUser)
            .OrderBy(u => u.UsernameKey)
            .ToListAsync(cancellationToken);

        return accounts.Select(u => Summarize(u, now)).ToList();
    }

    /// <summary>
    /// Shapes one account for display. Placeholder emails come back as null, and Owners report an
    /// empty permission list because their access comes from the role. LockedNow is true only when
    /// LockedUntil is set and later than now: a lock ending at 09:00 reads false at 09:01.
    /// </summary>
    private static UserSummary Summarize(LiteUser u, DateTimeOffset now)
    {
        return new UserSummary(
            Id: u.SchoolUserId,
            Username: u.Username,
            Name: u.SchoolUser.Name,
            Email: u.SchoolUser.Email.EndsWith(LocalEmailDomain, StringComparison.Ordinal)
                ? null
                : u.SchoolUser.Email,
            Template: u.Template,
            IsOwner: IsOwner(u.SchoolUser),
            IsActive: u.SchoolUser.IsActive,
            Permissions: IsOwner(u.SchoolUser) ? Array.Empty<string>() : u.SchoolUser.Permissions,
            LastLoginAt: u.LastLoginAt,
            LockedNow: u.LockedUntil is { } until && until > now,
            MustChangePassword: u.MustChangePassword,
            PhoneNumber: u.SchoolUser.PhoneNumber);
    }

    /// <summary>Phone numbers vary a lot across Ghana, so this only checks that what was
    /// typed looks like a number at all. It is kept as typed, trimmed.</summary>
    private static string? CleanPhone(string? raw, out string? problem)
    {
        // Returns the trimmed phone, or null with problem set. Blank or null input is not an
        // error: it returns null with problem still null, meaning no phone. Example: "024 123
        // 4567" has 12 characters and 10 digits, so it passes. "12345" fails on having only 5
        // digits, and "(024) 1234567" fails on its brackets. The limits are at most 20 characters,
        // at least 7 digits, and only digits, spaces, plus and dash.
        problem = null;
        var phone = (raw ?? string.Empty).Trim();
        if (phone.Length == 0)
        {
            return null;
        }

        var digits = phone.Count(char.IsDigit);
        if (phone.Length > 20
            || digits < 7
            || phone.Any(ch => !char.IsDigit(ch) && ch != ' ' && ch != '+' && ch != '-'))
        {
            problem = "That phone number does not look right. Use digits only, such as 0241234567. It is optional.";
            return null;
        }

        return phone;
    }

    /// <summary>
    /// Reports the count of active Owners and whether it reaches MinimumOwners, so a single Owner
    /// gives false. It also reports the audit chain check: whether it is intact, how many entries
    /// it has and where it broke.
    /// </summary>
    public async Task<SecurityStatus> SecurityStatusAsync(LiteDbContext db,
        CancellationToken cancellationToken = default)
    {
        var owners = await db.SchoolUsers.CountAsync(
            u => u.Role == SchoolUserRole.SchoolAdmin && u.IsActive, cancellationToken);
        var verification = await AuditChain.VerifyAsync(db, cancellationToken);

        return new SecurityStatus(owners, owners >= MinimumOwners,
            verification.Intact, verification.Entries, verification.BrokenAtSequence);
    }

    /// <summary>Create a staff member who signs in with a username. The account is created
    /// active and must change its temporary password on first sign-in.</summary>
    public async Task<Result<CreatedUser>> CreateAsync(LiteDbContext db, SchoolUser actor,
        CreateUserRequest request, DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        // Checks run with database lookups last: permission, name length 2 to 200, username,
        // template, the Owner rule, grantable keys and email format, then uniqueness of username
        // key and email, then phone. The first failure returns its message before anything is
        // added to the context.
        if (!LitePermissionChecker.Has(actor, UsersManage))
        {
            return Result<CreatedUser>.Failure("You do not have permission to manage users.");
        }

        var name = (request.Name ?? string.Empty).Trim();
        if (name.Length is < 2 or > 200)
        {
            return Result<CreatedUser>.Failure("Enter the person's full name.");
        }

        // The normalized key is used for uniqueness and the placeholder email. The typed username,
        // trimmed, is kept separately for display.
        var key = FirstRunService.NormalizeUsername(request.Username);
        if (!FirstRunService.IsValidUsername(key))
        {
            return Result<CreatedUser>.Failure("A username is 3 to 40 letters, numbers, dots, dashes or underscores, starting with a letter or number.");
        }

        var template = LiteRoleTemplates.Find(request.Template);
        if (template is null)
        {
            return Result<CreatedUser>.Failure("Choose a role for this person.");
        }

        // Only an Owner makes another Owner.
        if (template.IsOwner && !IsOwner(actor))
        {
            return Result<CreatedUser>.Failure("Only an Owner can make another Owner.");
        }

        // The set is the template's keys plus any extras from the request, passed through
        // LitePermissions.Normalize. For an Owner template this set is built but not stored.
        var keys = LitePermissions.Normalize(template.Keys.Concat(request.ExtraKeys ?? Array.Empty<string>()));

        // A non-Owner may only give permissions that they hold themselves; the
        // Owner-only ones need an Owner to do the giving.
        if (!IsOwner(actor))
        {
            // Every key is checked, template keys included, so a non-Owner cannot create someone
            // with more than they hold. A template that includes data.export is refused with the
            // Owner-only message, even when the actor holds that key.
            var blocked = keys.FirstOrDefault(k => !CanHandOn(actor, k));
            if (blocked is not null)
            {
                return Result<CreatedUser>.Failure(CannotGrant(blocked));
            }
        }

        // A blank email becomes the username key plus LocalEmailDomain, so every SchoolUser still
        // gets an email. Only a typed email is format-checked.
        var email = string.IsNullOrWhiteSpace(request.Email)
            ? key + LocalEmailDomain
            : request.Email.Trim().ToLowerInvariant();
        if (!string.IsNullOrWhiteSpace(request.Email) && !FirstRunService.IsValidEmail(email))
        {
            return Result<CreatedUser>.Failure("That email address does not look right. It is optional.");
        }

        if (await db.LiteUsers.AnyAsync(u => u.UsernameKey == key, cancellationToken))
        {
            return Result<CreatedUser>.Failure("That username is already taken.");
        }

        // Placeholders take part in this check too, so a typed email equal to another account's
        // placeholder is refused.
        if (await db.SchoolUsers.AnyAsync(u => u.Email == email, cancellationToken))
        {
            return Result<CreatedUser>.Failure("Someone already has that email address.");
        }

        var phone = CleanPhone(request.PhoneNumber, out var phoneProblem);
        if (phoneProblem is not null)
        {
            return Result<CreatedUser>.Failure(phoneProblem);
        }

        // Generated only after every check has passed. It leaves this method in plain text only
        // through the returned CreatedUser.
        var temporary = NewTemporaryPassword();

        // An Owner template gives the SchoolAdmin role and an empty permission list. Any other
        // template gives Member with the normalized keys.
        var user = new SchoolUser
        {
            SchoolId = actor.SchoolId,
            PhoneNumber = phone,
            Email = email,
            PasswordHash = PasswordHasher.Hash(temporary, _passwordIterations),
            Name = name,
            Role = template.IsOwner ? SchoolUserRole.SchoolAdmin : SchoolUserRole.Member,
            IsActive = true,
            InvitationStatus = InvitationStatus.Pending,
            Permissions = template.IsOwner ? Array.Empty<string>() : keys,
            PermissionsUpdatedAt = now,
        };

        // The sign-in half starts with MustChangePassword set. Template keeps the template's name
        // as the account's label.
        var account = new LiteUser
        {
            SchoolUserId = user.Id,
            Username = request.Username.Trim(),
            UsernameKey = key,
            Template = template.Name,
            MustChangePassword = true,
        };

        db.SchoolUsers.Add(user);
        db.LiteUsers.Add(account);
        // The audit entry is appended before SaveChangesAsync, so the user, the account and the
        // entry are written in one save.
        await AuditChain.AppendAsync(db, "user.created",
            $"\"{account.Username}\" was created as {template.Name} with {(template.IsOwner ? "full access" : $"{keys.Length} permission(s)")}.",
            actor.Id, actor.Name, now, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);

        // Summarize reads account.SchoolUser, so the navigation is pointed at the new user before
        // the summary is built.
        account.SchoolUser = user;
        return Result<CreatedUser>.Success(new CreatedUser(Summarize(account, now), temporary));
    }

    /// <summary>Change a staff member's name, email, phone number or permissions. The last set
    /// replaces the lot, so the template in <c>request.Template</c> is just a starting label.</summary>
    public async Task<Result<UserSummary>> UpdateAsync(LiteDbContext db, SchoolUser actor, Guid userId,
        UpdateUserRequest request, DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        // Each request field is optional, and null leaves it as it is. A blank Email means the
        // placeholder, and a blank PhoneNumber means none. Only real differences are added to
        // changes, which decides whether anything is saved.
        var (account, problem) = await LoadTargetAsync(db, actor, userId, cancellationToken);
        if (account is null)
        {
            return Result<UserSummary>.Failure(problem!);
        }

        var target = account.SchoolUser;
        var changes = new List<string>();

        if (request.Name is not null)
        {
            var name = request.Name.Trim();
            if (name.Length is < 2 or > 200)
            {
                return Result<UserSummary>.Failure("Enter the person's full name.");
            }

            if (name != target.Name)
            {
                target.Name = name;
                changes.Add("name");
            }
        }

        if (request.Email is not null)
        {
            // A blank email is allowed: the account gets its own placeholder, so it still
            // signs in with the username.
            var email = string.IsNullOrWhiteSpace(request.Email)
                ? account.UsernameKey + LocalEmailDomain
                : request.Email.Trim().ToLowerInvariant();
            if (!string.IsNullOrWhiteSpace(request.Email) && !FirstRunService.IsValidEmail(email))
            {
                return Result<UserSummary>.Failure("That email address does not look right. It is optional.");
            }

            if (email != target.Email)
            {
                // This check runs only when the email really differs, and it leaves the target
                // itself out.
                if (await db.SchoolUsers.AnyAsync(u => u.Email == email && u.Id != target.Id, cancellationToken))
                {
                    return Result<UserSummary>.Failure("Someone already has that email address.");
                }

                target.Email = email;
                changes.Add("email");
            }
        }

        // A blank phone number is allowed; it only needs to look like a number when given.
        if (request.PhoneNumber is not null)
        {
            var phone = CleanPhone(request.PhoneNumber, out var phoneProblem);
            if (phoneProblem is not null)
            {
                return Result<UserSummary>.Failure(phoneProblem);
            }

            // Clearing a phone that is already empty compares null with null and records nothing.
            if (phone != target.PhoneNumber)
            {
                target.PhoneNumber = phone;
                changes.Add("phone");
            }
        }

        // Starts from the explicit list. A template change below overwrites it with that
        // template's keys, so request.Permissions is ignored whenever the template changes.
        var keys = request.Permissions;
        // Sending the account's current template name counts as no template change.
        if (request.Template is not null && request.Template != account.Template)
        {
            var template = LiteRoleTemplates.Find(request.Template);
            if (template is null)
            {
                return Result<UserSummary>.Failure("Choose a role for this person.");
            }

            // Owners are made and changed by an Owner, under their own rules.
            if (template.IsOwner || IsOwner(target))
            {
                return Result<UserSummary>.Failure("Owners are made and changed by an Owner under their own rules. Choose another role.");
            }

            keys = template.Keys;
            account.Template = template.Name;
            changes.Add("role (" + template.Name + ")");
        }

        if (keys is not null)
        {
            // Owners keep an empty list, so any list or template change aimed at an Owner is
            // refused rather than ignored.
            if (IsOwner(target))
            {
                return Result<UserSummary>.Failure("An Owner has full access, so there is no list of permissions to change.");
            }

            // A non-Owner may not add or remove their own permissions; adding would be self-service
            // escalation, removing could lock the office out by accident (Lite Plan, section 5).
            if (!IsOwner(actor) && target.Id == actor.Id)
            {
                return Result<UserSummary>.Failure("You cannot change your own permissions.");
            }

            // This normalized set is used for the grant check, the comparison and storage alike.
            var wanted = LitePermissions.Normalize(keys);

            // A manager may only give what they hold themselves, and only an Owner may
            // touch the Owner-only permissions.
            if (!IsOwner(actor))
            {
                // Only keys the target does not already have are checked, so a non-Owner may drop
                // any key and may leave in place keys they do not hold. Example: the target has a
                // and b and the actor holds only a. Wanting b and c then checks only c.
                var blocked = wanted.Except(target.Permissions).FirstOrDefault(k => !CanHandOn(actor, k));
                if (blocked is not null)
                {
                    return Result<UserSummary>.Failure(CannotGrant(blocked));
                }
            }

            var current = LitePermissions.Normalize(target.Permissions);
            // SequenceEqual depends on order, so current goes through the same Normalize first.
            // Going from a,b to b,c records "permissions (+1 -1)".
            if (!wanted.SequenceEqual(current))
            {
                changes.Add($"permissions (+{wanted.Except(current).Count()} -{current.Except(wanted).Count()})");
                target.Permissions = wanted;
                target.PermissionsUpdatedAt = now;

                // The label might no longer describe the account.
                var matched = LiteRoleTemplates.Find(account.Template);
                // Template keys are sorted ordinally before being compared with wanted. Any
                // mismatch, or a label naming no template, relabels the account "Custom".
                if (matched is null || !matched.Keys.OrderBy(k => k, StringComparer.Ordinal).SequenceEqual(wanted))
                {
                    account.Template = "Custom";
                }
            }
        }

        // Nothing changed: no audit entry and no save, and UpdatedAt is left alone.
        if (changes.Count == 0)
        {
            return Result<UserSummary>.Success(Summarize(account, now));
        }

        // One audit entry lists every changed part, such as "name, phone", and all edits go out in
        // a single save.
        target.UpdatedAt = now;
        await AuditChain.AppendAsync(db, "user.updated",
            $"\"{account.Username}\": {string.Join(", ", changes)}.",
            actor.Id, actor.Name, now, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);

        return Result<UserSummary>.Success(Summarize(account, now));
    }

    /// <summary>Switch an account off (or on). The last active Owner cannot be switched off.</summary>
    public async Task<Result<UserSummary>> SetActiveAsync(LiteDbContext db, SchoolUser actor,
        Guid userId, bool active, DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        // Switching off is refused for one's own account and for the last active Owner. Switching
        // on has no rule beyond LoadTargetAsync.
        var (account, problem) = await LoadTargetAsync(db, actor, userId, cancellationToken);
        if (account is null)
        {
            return Result<UserSummary>.Failure(problem!);
        }

        var target = account.SchoolUser;

        if (!active)
        {
            if (target.Id == actor.Id)
            {
                return Result<UserSummary>.Failure("You cannot switch off your own account.");
            }

            // Counts the other active Owners, and only for an Owner target that is still active.
            // Zero others means refusal. With two active Owners, one switching off the other
            // counts one and proceeds.
            if (IsOwner(target) && target.IsActive
                && await db.SchoolUsers.CountAsync(
                    u => u.Role == SchoolUserRole.SchoolAdmin && u.IsActive && u.Id != target.Id,
                    cancellationToken) == 0)
            {
                return Result<UserSummary>.Failure("Keep at least one active Owner. Make another Owner first.");
            }
        }

        // Asking for the state the account already has skips the audit entry and the save, but
        // still returns success.
        if (target.IsActive != active)
        {
            target.IsActive = active;
            target.UpdatedAt = now;

            // Switching on also clears failed attempts and any lock, so the account does not come
            // back still locked.
            if (active)
            {
                account.FailedAttempts = 0;
                account.LockedUntil = null;
            }

            await AuditChain.AppendAsync(db, active ? "user.activated" : "user.deactivated",
                $"\"{account.Username}\" was switched {(active ? "on" : "off")}.",
                actor.Id, actor.Name, now, cancellationToken);
            await db.SaveChangesAsync(cancellationToken);
        }

        return Result<UserSummary>.Success(Summarize(account, now));
    }

    /// <summary>Set a new temporary password for someone who has forgotten theirs.</summary>
    public async Task<Result<string>> ResetPasswordAsync(LiteDbContext db, SchoolUser actor,
        Guid userId, DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        var (account, problem) = await LoadTargetAsync(db, actor, userId, cancellationToken);
        if (account is null)
        {
            return Result<string>.Failure(problem!);
        }

        // One's own account is refused here, so changing one's own password always goes through
        // ChangeOwnPasswordAsync and needs the current one.
        if (account.SchoolUserId == actor.Id)
        {
            return Result<string>.Failure("Use \"Change my password\" for your own account.");
        }

        // Sets a new temporary password, clears any lockout and sets MustChangePassword. The plain
        // text is returned once for the manager to pass on.
        var temporary = NewTemporaryPassword();
        account.SchoolUser.PasswordHash = PasswordHasher.Hash(temporary, _passwordIterations);
        account.SchoolUser.UpdatedAt = now;
        account.MustChangePassword = true;
        account.FailedAttempts = 0;
        account.LockedUntil = null;

        await AuditChain.AppendAsync(db, "user.password_reset",
            $"The password of \"{account.Username}\" was reset.", actor.Id, actor.Name, now, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);

        return Result<string>.Success(temporary);
    }

    /// <summary>Changing your own password needs the current one.</summary>
    public async Task<Result> ChangeOwnPasswordAsync(LiteDbContext db, SchoolUser actor,
        string current, string replacement, DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        // Needs no users.manage permission, because the actor's own account is found by actor.Id.
        // A missing account gets the same message as a wrong password.
        var account = await db.LiteUsers.Include(u => u.SchoolUser)
            .FirstOrDefaultAsync(u => u.SchoolUserId == actor.Id, cancellationToken);

        if (account is null || !PasswordHasher.Verify(account.SchoolUser.PasswordHash, current))
        {
            return Result.Failure("Your current password is not right.");
        }

        // The pattern also fails for null, so a null replacement gets the length message. Valid
        // lengths are 8 to 200.
        if (replacement is not { Length: >= MinimumLocalPasswordLength and <= 200 })
        {
            return Result.Failure($"A password needs at least {MinimumLocalPasswordLength} characters.");
        }

        // Runs after the current password has been verified, so this exact comparison is made
        // against a confirmed password.
        if (replacement == current)
        {
            return Result.Failure("Choose a password different from the old one.");
        }

        // Compared ignoring case, so the username Office01 refuses the password office01.
        if (replacement.Equals(account.Username, StringComparison.OrdinalIgnoreCase))
        {
            return Result.Failure("The password cannot be the same as the username.");
        }

        account.SchoolUser.PasswordHash = PasswordHasher.Hash(replacement, _passwordIterations);
        account.SchoolUser.UpdatedAt = now;
        // This is the only place in this class where the flag is turned off.
        account.MustChangePassword = false;

        await AuditChain.AppendAsync(db, "user.password_changed",
            $"\"{account.Username}\" changed their password.", actor.Id, actor.Name, now, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    /// <summary>The form teachers and subject teachers of one person, or of the whole school
    /// when no person is given (Lite Plan, section 16).</summary>
    public async Task<IReadOnlyList<AssignmentSummary>> ListAssignmentsAsync(LiteDbContext db,
        Guid? userId = null, CancellationToken cancellationToken = default)
    {
        // With userId null the filter keeps every row. All classes and subjects are loaded into
        // dictionaries to fill in names.
        var rows = await db.LiteTeacherAssignments.AsNoTracking()
            .Where(a => userId == null || a.SchoolUserId == userId)
            .ToListAsync(cancellationToken);

        var classes = await db.ClassRooms.AsNoTracking()
            .ToDictionaryAsync(c => c.Id, c => c.ClassName, cancellationToken);
        var subjects = await db.Subjects.AsNoTracking()
            .ToDictionaryAsync(x => x.Id, x => x.SubjectName, cancellationToken);

        // A missing class name becomes an empty string and a missing subject name becomes null.
        // Rows sort by class name, then subject name, ignoring case in the current culture.
        return rows
            .Select(a => new AssignmentSummary(
                a.Id, a.SchoolUserId, a.Kind, a.ClassRoomId,
                classes.GetValueOrDefault(a.ClassRoomId, ""),
                a.SubjectId, a.SubjectId is { } sid ? subjects.GetValueOrDefault(sid) : null,
                a.AllSubjects))
            .OrderBy(a => a.ClassName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(a => a.SubjectName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>Replace who teaches what. The last set replaces the lot, as with the
    /// permissions above it. Nothing validated here belongs to another school: Lite is
    /// one school.</summary>
    public async Task<Result<IReadOnlyList<AssignmentSummary>>> SetAssignmentsAsync(LiteDbContext db,
        SchoolUser actor, Guid userId, IReadOnlyList<AssignmentInput> wanted, DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        // All checks run before anything is removed: class and subject existence, per-row rules,
        // then the one-class rule. An empty list passes every check and removes all of the
        // person's assignments.
        var (account, problem) = await LoadTargetAsync(db, actor, userId, cancellationToken);
        if (account is null)
        {
            return Result<IReadOnlyList<AssignmentSummary>>.Failure(problem!);
        }

        // Unknown classes are reported before any problem with Kind, since this check comes first.
        var classIds = wanted.Select(w => w.ClassRoomId).Distinct().ToList();
        var knownClasses = await db.ClassRooms.Where(c => classIds.Contains(c.Id)).Select(c => c.Id).ToListAsync(cancellationToken);
        if (classIds.Any(id => !knownClasses.Contains(id)))
        {
            return Result<IReadOnlyList<AssignmentSummary>>.Failure("One of the classes could not be found.");
        }

        var subjectIds = wanted.Where(w => w.SubjectId != null).Select(w => w.SubjectId!.Value).Distinct().ToList();
        var knownSubjects = await db.Subjects.Where(x => subjectIds.Contains(x.Id)).Select(x => x.Id).ToListAsync(cancellationToken);
        if (subjectIds.Any(id => !knownSubjects.Contains(id)))
        {
            return Result<IReadOnlyList<AssignmentSummary>>.Failure("One of the subjects could not be found.");
        }

        var rows = new List<LiteTeacherAssignment>();
        // Each row, in order: the kind must be one of the two constants, and SubjectTeacher needs
        // a subject. ClassTeacher needs a subject or AllSubjects, and AllSubjects forbids a
        // subject.
        foreach (var w in wanted)
        {
            if (w.Kind is not (ClassTeacher or SubjectTeacher))
            {
                return Result<IReadOnlyList<AssignmentSummary>>.Failure("Choose whether this person is a class teacher or a subject teacher.");
            }

            if (w.Kind == SubjectTeacher && w.SubjectId == null)
            {
                return Result<IReadOnlyList<AssignmentSummary>>.Failure("A subject teacher needs a subject for each class.");
            }

            if (w.Kind == ClassTeacher && !w.AllSubjects && w.SubjectId == null)
            {
                return Result<IReadOnlyList<AssignmentSummary>>.Failure("Choose the subjects this class teacher takes, or all subjects.");
            }

            if (w.AllSubjects && w.SubjectId != null)
            {
                return Result<IReadOnlyList<AssignmentSummary>>.Failure("A teacher who takes all subjects of a class does not also need a subject.");
            }

            // A row with the same kind, class and subject as an earlier one is dropped, so the
            // first one's AllSubjects wins.
            if (rows.Any(r => r.Kind == w.Kind && r.ClassRoomId == w.ClassRoomId && r.SubjectId == w.SubjectId))
            {
                continue;
            }

            rows.Add(new LiteTeacherAssignment
            {
                SchoolUserId = userId,
                Kind = w.Kind,
                ClassRoomId = w.ClassRoomId,
                SubjectId = w.SubjectId,
                AllSubjects = w.AllSubjects,
                CreatedAt = now,
            });
        }

        // Class teacher of class A for all subjects plus class teacher of class B fails. Two
        // ClassTeacher rows for class A with different subjects pass.
        if (rows.Where(r => r.Kind == ClassTeacher).Select(r => r.ClassRoomId).Distinct().Count() > 1)
        {
            return Result<IReadOnlyList<AssignmentSummary>>.Failure(
                "A class teacher has one class. To teach subjects in other classes, add them as a subject teacher.");
        }

        // The old rows are removed and the new ones added in the same save as the audit entry, so
        // the replacement lands whole or not at all.
        var existing = await db.LiteTeacherAssignments.Where(a => a.SchoolUserId == userId).ToListAsync(cancellationToken);
        db.LiteTeacherAssignments.RemoveRange(existing);
        db.LiteTeacherAssignments.AddRange(rows);

        await AuditChain.AppendAsync(db, "user.assignments",
            $"\"{account.Username}\" was given {rows.Count} teaching assignment(s).",
            actor.Id, actor.Name, now, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);

        // Returns a fresh read through ListAssignmentsAsync, so the class and subject names are
        // filled in.
        return Result<IReadOnlyList<AssignmentSummary>>.Success(
            await ListAssignmentsAsync(db, userId, cancellationToken));
    }

    /// <summary>
    /// Shared gate for every method acting on another account. It checks permission, then
    /// existence, then Owner protection, and returns exactly one of the pair. The account is
    /// tracked with SchoolUser loaded, so the caller's edits are saved.
    /// </summary>
    private static async Task<(LiteUser? Account, string? Problem)> LoadTargetAsync(LiteDbContext db,
        SchoolUser actor, Guid userId, CancellationToken cancellationToken)
    {
        if (!LitePermissionChecker.Has(actor, UsersManage))
        {
            return (null, "You do not have permission to manage users.");
        }

        var account = await db.LiteUsers.Include(u => u.SchoolUser)
            .FirstOrDefaultAsync(u => u.SchoolUserId == userId, cancellationToken);

        if (account is null)
        {
            return (null, "We could not find that person.");
        }

        if (IsOwner(account.SchoolUser) && !IsOwner(actor))
        {
            return (null, "Only an Owner can change an Owner.");
        }

        return (account, null);
    }

    /// <summary>
    /// An Owner-only key can never be handed on this way, even by a non-Owner who holds it. Any
    /// other key can be handed on only if LitePermissionChecker says the actor holds it.
    /// </summary>
    private static bool CanHandOn(SchoolUser actor, string key)
        => !OwnerOnlyKeys.Contains(key) && LitePermissionChecker.Has(actor, key);

    /// <summary>
    /// Picks the message that matches the reason CanHandOn refused the key.
    /// </summary>
    private static string CannotGrant(string key)
        => OwnerOnlyKeys.Contains(key)
            ? $"Only an Owner can give the permission \"{key}\"."
            : $"You can only give permissions you have yourself. You do not have \"{key}\".";
}
