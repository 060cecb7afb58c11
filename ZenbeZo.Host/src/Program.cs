/*
 * Configures and runs a local web host: it registers options, an operating-system-specific key
 * protector, app state, sessions, licensing and a custom authentication scheme, then builds the
 * app and initializes its state before serving. Each request then passes through a fixed chain of
 * checks: static files first, then a loopback check, a client-header check for non-GET/HEAD
 * requests, a readiness gate, authentication, a forced password-change gate, authorization, and a
 * licence gate on writes. Only after all of these do the mapped endpoints and controllers run, so
 * reordering the `app.Use` calls changes which checks apply to which routes.
 */
using System.Security.Claims;
using System.Text.Json.Serialization;
using ZenbeZo.Core.Auth;
using ZenbeZo.Core.Licensing;
using ZenbeZo.Core.Setup;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.StaticFiles;
using ZenbeZo.Core.Users;
using Microsoft.EntityFrameworkCore;
using System.Net;
using ZenbeZo.Host;

public class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
            WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot")
        });

        // When `Lite:Url` is not configured, the host listens only on the loopback address at port
        // 5187.
        builder.WebHost.UseUrls(builder.Configuration["Lite:Url"] ?? "http://127.0.0.1:5187");
        // This assignment runs after configuration is loaded, so any configured `App:ApiBaseUrl`
        // is overwritten with "/lite".
        builder.Configuration["App:ApiBaseUrl"] = "/lite";

        builder.Services.AddOptions<LiteHostOptions>().BindConfiguration("Lite");
        // Exposes the bound options object directly, so the factories below can take
        // `LiteHostOptions` instead of `IOptions<LiteHostOptions>`. As a singleton, it is read
        // once on first resolve.
        builder.Services.AddSingleton(sp => sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<LiteHostOptions>>().Value);
        builder.Services.AddSingleton(TimeProvider.System);
        // Windows gets DPAPI and macOS gets a keychain-backed protector. Any other platform gets a
        // protector that throws on use, so the failure appears at the first protect or unprotect
        // call rather than at startup.
        builder.Services.AddSingleton<ZenbeZo.Core.Security.IMachineKeyProtector>(_ =>
            OperatingSystem.IsWindows() ? new ZenbeZo.Core.Security.DpapiMachineKeyProtector()
            : OperatingSystem.IsMacOS() ? new ZenbeZo.Core.Security.KeyedMachineKeyProtector(new ZenbeZo.Core.Security.MacKeychainSecretStore())
            : new UnsupportedMachineKeyProtector());
        builder.Services.AddSingleton(sp =>
        {
            var options = sp.GetRequiredService<LiteHostOptions>();
            // A null, empty or whitespace `StorePath` falls back to the default store location.
            var storePath = string.IsNullOrWhiteSpace(options.StorePath)
                ? ZenbeZo.Core.Data.LiteStorePaths.Default()
                : new ZenbeZo.Core.Data.LiteStorePaths(options.StorePath);
            return new LiteAppState(storePath, sp.GetRequiredService<ZenbeZo.Core.Security.IMachineKeyProtector>(), options);
        });
        // `IdleMinutes` becomes the session idle timeout; for example, 15 gives a 15-minute
        // timeout.
        builder.Services.AddSingleton(sp => new LiteSessionStore(idleTimeout: TimeSpan.FromMinutes(sp.GetRequiredService<LiteHostOptions>().IdleMinutes)));
        builder.Services.AddSingleton<LiteBackupService>();
        builder.Services.AddSingleton(sp =>
        {
            var options = sp.GetRequiredService<LiteHostOptions>();
            return new FirstRunService(sp.GetRequiredService<ZenbeZo.Core.Security.IMachineKeyProtector>(), options.KdfIterations, options.PasswordIterations);
        });
        builder.Services.AddSingleton(sp => new LoginService(sp.GetRequiredService<LiteHostOptions>().PasswordIterations));
        builder.Services.AddSingleton(sp => new LiteUserService(sp.GetRequiredService<LiteHostOptions>().PasswordIterations));
        // Scoped, so each request scope that resolves it gets its own `OpenDatabase()` result, and
        // the container disposes it with the scope if it is disposable.
        builder.Services.AddScoped(sp => sp.GetRequiredService<LiteAppState>().OpenDatabase());
        builder.Services.AddSingleton(sp => new ZenbeZo.Core.Licensing.LicenceStore(sp.GetRequiredService<LiteAppState>().Paths, sp.GetRequiredService<ZenbeZo.Core.Security.IMachineKeyProtector>()));
        builder.Services.AddHttpClient<ZenbeZo.Core.Licensing.ILicenceClient, ZenbeZo.Core.Licensing.HttpLicenceClient>(
            (sp, client) =>
        {
            client.BaseAddress = new Uri(sp.GetRequiredService<LiteHostOptions>().ApiUrl.TrimEnd('/') + "/");
            client.Timeout = TimeSpan.FromSeconds(20);
        });
        builder.Services.AddSingleton(sp =>
        {
            var options = sp.GetRequiredService<LiteHostOptions>();
            return new LicenceService(sp.GetRequiredService<LicenceStore>(), sp.GetRequiredService<ZenbeZo.Core.Licensing.ILicenceClient>(), sp.GetRequiredService<TimeProvider>(), options.LicencePublicKey, options.TrialDays);
        });
        builder.Services.AddSingleton<LicenceGate>();
        builder.Services.AddHostedService<LicenceCheckInService>();
        builder.Services.AddAuthentication("renvovex.lite")
            .AddScheme<AuthenticationSchemeOptions, LiteSessionAuthHandler>("renvovex.lite", _ => { });
        builder.Services.AddAuthorization();
        LiteSchoolApi.Add(builder.Services);

        var app = builder.Build();
        // This runs before `Run`, so `Status` has a value by the time the readiness gate below
        // reads it on the first request.
        app.Services.GetRequiredService<LiteAppState>().Initialize();

        // `UseDefaultFiles` must come before `UseStaticFiles` so that "/" is rewritten to the
        // default file. Because static files are served here, before the gates below, requests for
        // files in wwwroot short-circuit and skip all of those checks.
        app.UseDefaultFiles();
        app.UseStaticFiles(new StaticFileOptions
        {
            OnPrepareResponse = ctx => ctx.Context.Response.Headers.CacheControl = "no-store"
        });
        // Loopback only, twice over: 127.0.0.1 means nothing off this machine can
        // reach the port, and this refuses any request that did not come from it.
        app.Use(async (context, next) =>
        {
            // A null remote address, as with in-process connections that have no socket, is let
            // through.
            var remote = context.Connection.RemoteIpAddress;
            if (remote is not null && !IPAddress.IsLoopback(remote))
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            await next();
        });
        app.Use(async (context, next) =>
        {
            // Only the presence of `X-Lite-Client` is checked, not its value. OPTIONS requests
            // also need the header here, unlike in the licence gate.
            if (!HttpMethods.IsGet(context.Request.Method) && !HttpMethods.IsHead(context.Request.Method)
                && !context.Request.Headers.ContainsKey("X-Lite-Client"))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsJsonAsync(new { error = "missing_client_header", errors = new[] { "This request did not come from the app." } });
                return;
            }
            await next();
        });
        app.Use(async (context, next) =>
        {
            var store = context.RequestServices.GetRequiredService<LiteAppState>();
            var path = context.Request.Path;
            // The unlock flow has to answer before the app is ready.
            var alwaysAllowed = path.StartsWithSegments("/lite/status")
                || path.StartsWithSegments("/lite/setup")
                || path.StartsWithSegments("/lite/unlock")
                || path.StartsWithSegments("/lite/licence")
                || path.StartsWithSegments("/health");
            // Paths outside /lite and /school pass whatever the status is. When the state is not
            // `Ready`, /lite/users gets a 503, while /lite/setup/... and /school-free paths
            // continue.
            var guardedArea = path.StartsWithSegments("/lite") || path.StartsWithSegments("/school");
            if ((store.Status != LiteStatus.Ready && !alwaysAllowed) && guardedArea)
            {
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                await context.Response.WriteAsJsonAsync(new { error = "not_ready", status = store.Status.ToString(), errors = new[] { "The app is not ready." } });
                return;
            }
            await next();
        });
        app.UseAuthentication();
        app.Use(async (context, next) =>
        {
            // Until the person chooses a new password, only a few auth routes are reachable.
            if (context.User.HasClaim("lite_must_change_password", "true") && !IsPasswordChangeExempt(context.Request.Path))
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                await context.Response.WriteAsJsonAsync(new { error = "password_change_required", errors = new[] { "Choose your own password first." } });
                return;
            }
            await next();
        });
        app.UseAuthorization();
        app.Use(async (context, next) =>
        {
            var request = context.Request;
            // Every method except GET, HEAD and OPTIONS counts as a write.
            var writes = !HttpMethods.IsGet(request.Method) && !HttpMethods.IsHead(request.Method) && !HttpMethods.IsOptions(request.Method);
            var guarded = request.Path.StartsWithSegments("/lite") || request.Path.StartsWithSegments("/school");
            // Signing in, the license, and the first-run screens have to work with the
            // trial already over.
            var exempt = request.Path.StartsWithSegments("/lite/auth")
                || request.Path.StartsWithSegments("/lite/licence")
                || request.Path.StartsWithSegments("/lite/setup")
                || request.Path.StartsWithSegments("/lite/unlock");
            if (writes && guarded && !exempt)
            {
                // The licence state is fetched on each guarded write, so a change in licence takes
                // effect on the next request.
                var licence = context.RequestServices.GetRequiredService<LicenceGate>().Current();
                if (!licence.CanWrite)
                {
                    // A blocked write gets 402 with the licence state name and its message. Reads
                    // still go through, which leaves the app read-only.
                    context.Response.StatusCode = StatusCodes.Status402PaymentRequired;
                    await context.Response.WriteAsJsonAsync(new { error = "licence_read_only", state = licence.State.ToString(), errors = new[] { licence.Message } });
                    return;
                }
            }
            await next();
        });

        // /health is outside the guarded areas and on the password-change exempt list, so it
        // answers in every app state.
        app.MapGet("/health", () => Results.Ok(new
        {
            status = "ok",
            product = "ZenbeZo",
            version = FirstRunService.AppVersion,
            processId = Environment.ProcessId
        }));
        // Endpoints are mapped after all middleware, so every check above runs before any handler.
        LiteEndpoints.Map(app);
        app.MapControllers();
        app.Run();
    }

    // What a person who must change their password can still reach.
    internal static bool IsPasswordChangeExempt(PathString path)
        => path.StartsWithSegments("/lite/auth/me")
            || path.StartsWithSegments("/lite/auth/logout")
            || path.StartsWithSegments("/lite/auth/change-password")
            || path.StartsWithSegments("/lite/status")
            || path.StartsWithSegments("/health");
}

/// <summary>Refuses to protect anything on platforms without a key store.</summary>
internal sealed class UnsupportedMachineKeyProtector : ZenbeZo.Core.Security.IMachineKeyProtector
{
    /// <summary>
    /// Both methods throw, so any service that stores or reads protected data fails on unsupported
    /// platforms at the moment it tries.
    /// </summary>
    public byte[] Protect(byte[] data) => throw new PlatformNotSupportedException("ZenbeZo needs Windows or macOS.");
    public byte[] Unprotect(byte[] data) => throw new PlatformNotSupportedException("ZenbeZo needs Windows or macOS.");
}
