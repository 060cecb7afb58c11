/*
 * Runs the SMS balance-check job against a second outside-services process that reports 15
 * credits. It then checks that exactly one low-balance notification results. LowSmsBalanceApp
 * starts that process before the base fixture initialises, points the SMS provider's base URL at
 * it, and kills it after disposal.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace RennoRex.Tests.Platform;

/// <summary>
/// <see cref="PlatformApp"/> whose Arkesel account is a second outside-servers stand-in (the one the solution builds,
/// on 127.0.0.1:5998 with SMTP on 1026) holding 15 SMS credits, so that the platform's balance check has a low balance to read.
/// </summary>
public class LowSmsBalanceApp : PlatformApp
{
    private const string ArkeselHost = "http://127.0.0.1:5998";
    private Process? _standIn;

    public override async Task InitializeAsync()
    {
        var output = new DirectoryInfo(AppContext.BaseDirectory);
        // The path climbs from the test output folder and reuses its last two folder names. For
        // example, bin/Debug/net8.0 becomes stubs/OutsideServices/bin/Debug/net8.0, so that
        // project must be built with the same configuration.
        var build = Path.Combine(output.FullName, "../../../../../stubs/OutsideServices/bin", output.Parent!.Name, output.Name);
        _standIn = Process.Start(new ProcessStartInfo("dotnet",
            ["OutsideServices.dll", "--OutsideServices:HttpUrl=" + ArkeselHost, "--OutsideServices:SmtpPort=1026", "--OutsideServices:SmsBalance=15",
             "--OutsideServices:DataPath=" + Directory.CreateTempSubdirectory("low-sms-balance").FullName]) { WorkingDirectory = build })!;
        using var http = new HttpClient();
        await EventuallyAsync(async () =>
        {
            // A refused connection while the process is still starting counts as not ready, rather
            // than failing the fixture.
            try { return (await http.GetAsync(ArkeselHost + "/health")).IsSuccessStatusCode; }
            catch (HttpRequestException) { return false; }
        }, "second stand-in started");
        await base.InitializeAsync();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        // This source is added after the base configuration, so its base URL replaces any earlier
        // value.
        builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection([new("ArkeselSettings:BaseUrl", ArkeselHost + "/arkesel/")]));
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        // Kill(true) ends the whole process tree started through dotnet.
        _standIn?.Kill(true);
    }
}

public class SmsBalanceCheckTests(LowSmsBalanceApp app) : IClassFixture<LowSmsBalanceApp>
{
    [Fact]
    public async Task Platform_SMS_balance_check_reads_the_provider_balance_and_notifies_once_a_day_when_it_is_low()
    {
        await app.RunJobsAsync("sms-balance-check");
        // Running the job twice yields one notification, which is the once-a-day rule.
        await app.RunJobsAsync("sms-balance-check");

        var low = Assert.Single(await app.NotificationsAsync("sms.balance-low"));
        Assert.Equal("Arkesel has 15 credits remaining.", low.GetProperty("message").GetString());
    }
}
