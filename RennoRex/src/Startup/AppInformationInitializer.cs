using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZalraNex.Database;

namespace RennoRex.Startup;

/// <summary>
/// Seeds <see cref="RalleTo.Domain.Entities.AppInformation"/> rows that are missing and removes
/// retired keys. Existing rows are never overwritten; the Admin UI stays on top.
/// </summary>
public static class AppInformationInitializer
{
    /// <summary>
    /// Each is a <c>(key, resolver)</c> pair naming the row to seed: the resolver reads the value
    /// from configuration or returns a fixed default.
    /// </summary>
    private static readonly (string Key, Func<IConfiguration, string?> Resolver)[] SeedKeys =
    {
        ("RootDomain",
            cfg => cfg["App:RootDomain"]),
        ("SchoolPortal",
            cfg => cfg["App:SchoolAppBaseUrl"]),
        ("ParentPortal",
            cfg => cfg["App:ParentAppBaseUrl"]),
        ("ConsolePortal",
            cfg => cfg["App:PlatformAppBaseUrl"]),
        ("ApiBaseUrl",
            cfg => cfg["App:ApiBaseUrl"]),
        ("PlatformPaymentProvider",
            cfg => cfg["App:PlatformPaymentProvider"]),

        ("LandingPageDomain",
            cfg => cfg["App:LandingPageDomain"]),
        ("LandingPageToken",
            cfg => cfg["App:LandingPageToken"]),

        ("TrialDays",
            cfg => cfg["App:TrialDays"]),

        ("SmsProvider",
            cfg => cfg["App:SmsProvider"]),

        ("SMSAmount",
            cfg => cfg["App:SMSAmount"]),

        ("SMSQuantity",
            cfg => cfg["App:SMSQuantity"]),

        ("AiDraftingEnabled",
            cfg => cfg["AiSettings:Enabled"]),
        ("AiRequestsPerMinute",
            cfg => cfg["AiSettings:RequestsPerMinute"]),
        ("AiModel",
            cfg => cfg["AiSettings:Model"]),
        ("AiRequestsPerSchoolPerDay",
            _ => "30"),

        ("SupportCopilotEnabled",
            _ => "false"),

        ("BeceQuestionBankEnabled",
            _ => "false"),

        ("AssessQuestionImportEnabled",
            _ => "false"),

        ("AssessDemoEnabled",
            _ => "false"),
        ("AssessDemoPerIpPerDay",
            _ => "5"),
        ("AssessDemoGlobalPerDay",
            _ => "1000"),
        ("AssessDemoAiModel",
            _ => string.Empty),

        ("PaystackMoMoTransferFee",
            _ => "1"),
        ("PaystackBankTransferFee",
            _ => "8"),

        ("ZenbeZoAnnualPrice",
            _ => string.Empty),
        ("ZenbeZoTrialDays",
            _ => "30"),
        ("ZenbeZoMaxActivations",
            _ => "2"),
        ("ZenbeZoCheckInDays",
            _ => "60"),
        ("ZenbeZoGraceDays",
            _ => "30"),
    };

    /// <summary>
    /// Startup entry point; call once after the schema is ready. A single SaveChangesAsync at the
    /// end commits the removals and seeds together, so a failure leaves neither applied.
    /// </summary>
    public static async Task InitializeAsync(IServiceProvider services, ILogger logger, CancellationToken ct = default)
    {
        // AppDbContext is scoped, so a scope is created here rather than resolving it from the
        // root provider.
        using var scope = services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var configuration = scope.ServiceProvider.GetRequiredService<IConfiguration>();

        // Retired App-row keys are removed.
        string[] obsoleteKeys = { "ZenbeZoPerTermPrice" };
        // Retired keys are deleted on every start, so a value set for them in the Admin UI is not
        // kept.
        var obsoleteRows = await db.AppInformation
            .Where(x => obsoleteKeys.Contains(x.Key))
            .ToListAsync(ct);
        db.AppInformation.RemoveRange(obsoleteRows);

        foreach (var (key, resolver) in SeedKeys)
        {
            // Existence is checked per key before resolving, so a row edited in the Admin UI
            // always wins over configuration.
            var exists = await db.AppInformation.AnyAsync(x => x.Key == key, ct);
            if (exists) continue;

            var value = resolver(configuration);
            // A null or blank value seeds nothing, so the key is retried on the next start; keys
            // with an empty default, such as ZenbeZoAnnualPrice, are never seeded by this loop.
            if (string.IsNullOrWhiteSpace(value)) continue;

            db.AppInformation.Add(new RalleTo.Domain.Entities.AppInformation
            {
                Key = key,
                Value = value,
                CreatedAt = DateTimeOffset.UtcNow
            });
        }

        // Nothing is written when every key already exists and no retired rows were found.
        await db.SaveChangesAsync(ct);
    }
}
