namespace RalleTo.Application.Common;

using Microsoft.Extensions.Configuration;

/// <summary>
/// Live-test mode: SMS destined for a test school is rerouted to one shared test
/// number and transactional email to one shared inbox, so test signups don't spend
/// real messages.
/// </summary>
public static class TestAccountRedirect
{
    public static IReadOnlyCollection<Guid> GetTestSchoolIds(IConfiguration config)
    {
        var ids = new List<Guid>(2);
        // A missing or malformed id is skipped; with neither id set, no school counts as a test
        // school.
        if (Guid.TryParse(config["App:BasicTestAccount"], out var basic))
        {
            ids.Add(basic);
        }
        if (Guid.TryParse(config["App:ProTestAccount"], out var pro))
        {
            ids.Add(pro);
        }
        return ids;
    }

    /// <summary>
    /// Reads config on every call, so a change to the ids takes effect without a restart.
    /// </summary>
    public static bool IsTestSchool(IConfiguration config, Guid schoolId) =>
        GetTestSchoolIds(config).Contains(schoolId);

    /// <summary>
    /// Rerouting needs both a test school and a non-blank test number; otherwise the real number is
    /// used.
    /// </summary>
    public static string ResolvePhone(IConfiguration config, Guid schoolId, string actualPhone)
    {
        var testPhone = config["App:TestAccountPhone"];
        return IsTestSchool(config, schoolId) && !string.IsNullOrWhiteSpace(testPhone) ? testPhone : actualPhone;
    }

    public static string ResolveEmail(IConfiguration config, Guid schoolId, string actualEmail)
    {
        var testEmail = config["App:TestAccountEmail"];
        return IsTestSchool(config, schoolId) && !string.IsNullOrWhiteSpace(testEmail) ? testEmail : actualEmail;
    }
}
