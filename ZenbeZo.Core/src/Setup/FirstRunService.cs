using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using ZenbeZo.Core.Audit;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Security;

namespace ZenbeZo.Core.Setup;

/// <summary>What the first-run screen sends.</summary>
public sealed record FirstRunRequest(string SchoolName, string? SchoolAddress, string OwnerName, string OwnerUsername, string OwnerPassword);

/// <summary>The recovery key is shown once, at the end of setup.</summary>
public sealed record FirstRunResult(string RecoveryKey, Guid SchoolId, Guid OwnerUserId);

/// <summary>
/// Sets a computer up: a new database key, the key file, the school database with its school, its
/// first Owner and the installation row.
/// </summary>
public sealed partial class FirstRunService(IMachineKeyProtector machine, int kdfIterations = 600_000, int passwordIterations = 600_000)
{
    private const string LocalEmailDomain = "@lite.local";

    public static string AppVersion { get; } =
        typeof(FirstRunService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? "1.0.0";

    /// <summary>The form usernames are matched in: trimmed and lower case.</summary>
    public static string NormalizeUsername(string? username) => (username ?? "").Trim().ToLowerInvariant();

    public static bool IsValidUsername(string key) => UsernamePattern().IsMatch(key);

    public static bool IsValidEmail(string email) =>
        email.Length <= 254 && MailAddress.TryCreate(email, out var address) && address.Address == email;

    public async Task<Result<FirstRunResult>> RunAsync(LiteStorePaths paths, FirstRunRequest request, DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        if (paths.IsSetUp)
        {
            return Result<FirstRunResult>.Failure("This computer is already set up.");
        }

        var schoolName = (request.SchoolName ?? "").Trim();
        var ownerName = (request.OwnerName ?? "").Trim();
        var key = NormalizeUsername(request.OwnerUsername);
        if (schoolName.Length is < 2 or > 200)
        {
            return Result<FirstRunResult>.Failure("Enter the school's name.");
        }

        if (ownerName.Length is < 2 or > 200)
        {
            return Result<FirstRunResult>.Failure("Enter your full name.");
        }

        if (!IsValidUsername(key))
        {
            return Result<FirstRunResult>.Failure("A username is 3 to 40 letters, numbers, dots, dashes or underscores, starting with a letter or number.");
        }

        if (request.OwnerPassword is not { Length: >= 8 and <= 200 })
        {
            return Result<FirstRunResult>.Failure("A password needs at least 8 characters.");
        }

        if (request.OwnerPassword.Equals(key, StringComparison.OrdinalIgnoreCase))
        {
            return Result<FirstRunResult>.Failure("The password cannot be the same as the username.");
        }

        // The key is wrapped before any file is made, so a computer that cannot protect it is
        // refused with nothing left behind.
        var databaseKey = RandomNumberGenerator.GetBytes(32);
        var recoveryKey = RecoveryKey.New();
        var envelope = KeyEnvelope.Wrap(databaseKey, RecoveryKey.Normalize(recoveryKey), machine, kdfIterations);

        Directory.CreateDirectory(paths.Root);
        // Without a key file a database left by an earlier attempt cannot be opened: start again.
        foreach (var leftover in new[] { paths.DatabasePath, paths.DatabasePath + "-wal", paths.DatabasePath + "-shm" })
        {
            File.Delete(leftover);
        }

        var school = new School
        {
            Name = schoolName,
            Slug = Slug(schoolName),
            Address = (request.SchoolAddress ?? "").Trim(),
            IsActive = true,
            SubscriptionStatus = SubscriptionStatus.Active,
            MaxActiveStudentsOverride = LiteDatabase.Unlimited,
            MaxStaffOverride = LiteDatabase.Unlimited,
            FeeManagementEnabledOverride = true,
            PayrollEnabledOverride = true,
            ExpenseTrackingEnabledOverride = true,
            InventoryManagementEnabledOverride = true,
            ParentPortalEnabledOverride = false,
            CustomDomainEnabledOverride = false,
            AiDraftingEnabledOverride = false,
            WhatsAppNotificationsEnabledOverride = false,
            AssessEnabledOverride = false,
            CreatedAt = now,
        };

        var owner = new SchoolUser
        {
            SchoolId = school.Id,
            Email = key + LocalEmailDomain,
            PasswordHash = PasswordHasher.Hash(request.OwnerPassword, passwordIterations),
            Name = ownerName,
            Role = SchoolUserRole.SchoolAdmin,
            IsActive = true,
            InvitationStatus = InvitationStatus.Accepted,
            CreatedAt = now,
        };

        await using (var db = LiteDatabase.Open(paths, databaseKey))
        {
            await LiteDatabase.EnsureSchemaAsync(db, cancellationToken);

            db.Schools.Add(school);
            db.SchoolUsers.Add(owner);
            db.LiteUsers.Add(new LiteUser
            {
                SchoolUserId = owner.Id,
                Username = request.OwnerUsername.Trim(),
                UsernameKey = key,
                Template = "Owner",
                CreatedAt = now,
            });
            db.LiteInstallations.Add(new LiteInstallation
            {
                InstallationId = Guid.NewGuid(),
                FirstRunAt = now,
                HighWaterMark = now,
                AppVersion = AppVersion,
                CreatedAt = now,
            });
            await AuditChain.AppendAsync(db, "school.setup",
                $"\"{school.Name}\" was set up, with \"{request.OwnerUsername.Trim()}\" as its Owner.",
                owner.Id, owner.Name, now, cancellationToken);
            await db.SaveChangesAsync(cancellationToken);
        }

        // The key file goes last: from here on the computer counts as set up.
        File.WriteAllText(paths.KeyFilePath, envelope.ToJson());

        return Result<FirstRunResult>.Success(new FirstRunResult(recoveryKey, school.Id, owner.Id));
    }

    private static string Slug(string name)
    {
        var slug = SlugSeparators().Replace(name.ToLowerInvariant(), "-").Trim('-');
        return slug.Length == 0 ? "school" : slug;
    }

    [GeneratedRegex("^[a-z0-9][a-z0-9._-]{2,39}$")]
    private static partial Regex UsernamePattern();

    [GeneratedRegex("[^a-z0-9]+")]
    private static partial Regex SlugSeparators();
}
