/*
 * Builds and runs the web host. It registers logging, CORS, a SignalR backplane on Redis, Hangfire
 * on PostgreSQL, rate limiting, caches, authorization handlers, filters and five cookie session
 * schemes, then builds the app and wires the request pipeline. Order matters in two places. The
 * CORS origin check reads a custom-domain cache that is only assigned after Build. Middleware also
 * runs in the order it is added, so the client address is rewritten before request logging and
 * rate limiting see it. After the pipeline is mapped, recurring Hangfire jobs are registered one
 * by one, each failure is logged rather than stopping startup, and RunAsync serves until shutdown.
 */
using System.Diagnostics;
using System.Threading.RateLimiting;
using Hangfire;
using Hangfire.PostgreSql;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.EntityFrameworkCore;
using RennoRex.Authorization;
using RennoRex.Caching;
using RennoRex.Filters;
using RennoRex.Hubs;
using RennoRex.Jobs;
using RennoRex.RateLimiting;
using RalleTo;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformAdmins;
using RalleTo.Application.Schools;
using RalleTo.Application.AI;
using RalleTo.Application.Assess;
using RalleTo.Application.Identity;
using RalleTo.Application.TwoFactor;
using ZalraNex;
using ZalraNex.Database;
using ZalraNex.FileStorage;
using EvvoRix.AI;
using EvvoRix.Email;
using EvvoRix.Payments;
using EvvoRix.Push;
using EvvoRix.Sms;
using EvvoRix.Turnstile;
using EvvoRix.WhatsApp;
using Serilog;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // --- Serilog ---
        builder.Host.UseSerilog((context, services, loggerConfig) =>
        {
            // Defaults come first and ReadFrom.Configuration comes after them, so levels and sinks
            // set in configuration are applied on top of these. Console output uses the compact
            // JSON formatter, one event per line.
            loggerConfig
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft.AspNetCore", Serilog.Events.LogEventLevel.Warning)
                .MinimumLevel.Override("Microsoft.EntityFrameworkCore", Serilog.Events.LogEventLevel.Warning)
                .ReadFrom.Configuration(context.Configuration)
                .Enrich.FromLogContext()
                .Enrich.WithMachineName()
                .Enrich.WithProperty("Application", "RennoRex")
                .Enrich.WithProperty("Environment", context.HostingEnvironment.EnvironmentName)
                .WriteTo.Console(new Serilog.Formatting.Compact.CompactJsonFormatter());

            // The Seq sink is added only when a server URL is configured. A missing API key is
            // passed through as null.
            var seqUrl = context.Configuration["Seq:ServerUrl"];
            if (!string.IsNullOrWhiteSpace(seqUrl))
            {
                loggerConfig.WriteTo.Seq(
                    serverUrl: seqUrl,
                    apiKey: context.Configuration["Seq:ApiKey"]);
            }
        });

        // --- Configuration ---
        var allowedOrigins = builder.Configuration
            .GetSection("AllowedOrigins")
            .Get<string[]>() ?? [];

        // Each host defaults to localhost and is lower-cased here. The CORS check below compares
        // it with an origin's host only, ignoring case, scheme and port.
        var appHost = (builder.Configuration["App:Host"] ?? "localhost").ToLowerInvariant();
        var consoleHost = (builder.Configuration["Console:Host"] ?? "localhost").ToLowerInvariant();
        var parentHost = (builder.Configuration["Parent:Host"] ?? "localhost").ToLowerInvariant();
        // Left null while services are registered and assigned right after Build. The CORS
        // predicate captures this variable, so while it is null custom domains are refused instead
        // of causing an exception.
        CustomDomainCache? customDomains = null;

        // Falls back to a local Redis on the default port when no connection string is set. Both
        // the SignalR backplane and the shared multiplexer below use this value.
        var redisConnection = builder.Configuration.GetConnectionString("Redis")
            ?? "localhost:6379";

        // The database connection string is required, so without it startup stops here. The
        // Hangfire storage below uses the same database.
        var connectionString = builder.Configuration.GetConnectionString("DefaultConnection")
            ?? throw new InvalidOperationException("Connection string 'DefaultConnection' not found.");

        // --- Services ---
        builder.Services.AddApplication();
        builder.Services.AddInfrastructure(builder.Configuration);
        builder.Services.AddRenvovexEmail(builder.Configuration);
        builder.Services.AddRenvovexAi(builder.Configuration);
        builder.Services.AddRenvovexPushNotifications(builder.Configuration);
        builder.Services.AddRenvovexSms(builder.Configuration);
        builder.Services.AddRenvovexWhatsApp(builder.Configuration);
        builder.Services.AddRenvovexTurnstile(builder.Configuration);
        builder.Services.AddRenvovexPayments(builder.Configuration);
        // Registers the FluentValidation validators found in the assembly that contains
        // IClassRoomService. Validators in any other assembly are not picked up by this call.
        builder.Services.AddValidatorsFromAssemblyContaining<RalleTo.Application.ClassRooms.IClassRoomService>();
        builder.Services.Configure<JwtSettings>(builder.Configuration.GetSection(JwtSettings.SectionName));

        builder.Services.AddCors(options =>
        {
            // AllowCredentials needs the exact origin echoed back rather than a wildcard. The
            // predicate allows that while still accepting custom domains that the cache learns at
            // run time.
            options.AddPolicy("RenvovexCors", policy =>
            {
                policy.SetIsOriginAllowed(origin =>
                {
                    // An exact, case-insensitive match on the whole origin string, so scheme and
                    // port must match too.
                    if (allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
                        return true;
                    // An origin that is not an absolute URI, such as the literal string null, is
                    // refused outright.
                    if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri))
                        return false;
                    if (string.Equals(uri.Host, appHost, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(uri.Host, consoleHost, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(uri.Host, parentHost, StringComparison.OrdinalIgnoreCase))
                        return true;
                    // Evaluates to false while the cache has not yet been assigned.
                    return customDomains?.IsKnownDomain(uri.Host) ?? false;
                })
                .AllowAnyHeader()
                .AllowAnyMethod()
                .AllowCredentials();
            });
        });
        builder.Services.AddSignalR().AddStackExchangeRedis(redisConnection, options =>
        {
            // The channel prefix defaults to one per environment name, so environments sharing one
            // Redis do not receive each other's hub messages. SignalR:RedisChannelPrefix overrides
            // this default.
            options.Configuration.ChannelPrefix =
                StackExchange.Redis.RedisChannel.Literal(
                    builder.Configuration["SignalR:RedisChannelPrefix"]
                    ?? $"renvovex-signalr-{builder.Environment.EnvironmentName}");
        });
        // Created on first resolve rather than at startup, and kept as one instance for everything
        // that resolves it.
        builder.Services.AddSingleton<StackExchange.Redis.IConnectionMultiplexer>(_ =>
        {
            var connectionOptions = StackExchange.Redis.ConfigurationOptions.Parse(redisConnection);
            // With AbortOnConnectFail off, Connect does not throw when Redis is unreachable. The
            // multiplexer keeps retrying in the background, and commands fail until it connects.
            connectionOptions.AbortOnConnectFail = false;
            return StackExchange.Redis.ConnectionMultiplexer.Connect(connectionOptions);
        });

        // Job storage lives in the main PostgreSQL database. Jobs therefore survive restarts, and
        // every instance pointed at that database shares the same queues and recurring schedule.
        builder.Services.AddHangfire(config =>
        {
            config.UsePostgreSqlStorage(options =>
            {
                options.UseNpgsqlConnection(connectionString);
            });
        });

        // Two servers run in this process. This one takes only the default queue with Hangfire's
        // default worker count, and the next takes only sms, so a backlog of SMS jobs cannot
        // occupy the workers other jobs need.
        builder.Services.AddHangfireServer(options =>
        {
            options.ServerName = $"{Environment.MachineName}:default";
            options.Queues = new[] { "default" };
        });

        builder.Services.AddHangfireServer(options =>
        {
            options.ServerName = $"{Environment.MachineName}:sms";
            options.Queues = new[] { "sms" };
            // Defaults to 2 workers when Hangfire:SmsWorkerCount is not set.
            options.WorkerCount = builder.Configuration.GetValue<int>("Hangfire:SmsWorkerCount", 2);
        });

        builder.Services.AddRateLimiter(options =>
        {
            // Rejected requests get 429 instead of the middleware's default 503.
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;

            var permitLimit = builder.Configuration.GetValue<int>("RateLimiting:PermitLimit", 300);
            var windowSeconds = builder.Configuration.GetValue<int>("RateLimiting:WindowSeconds", 60);

            // One global limiter covers every endpoint, partitioned per client address. The
            // partition key is read when a request reaches UseRateLimiter, which comes after the
            // address-rewriting middleware below.
            options.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, string>(context =>
            {
                // Health probes get no limiter, so monitoring is never throttled and never uses up
                // anyone's permits.
                if (context.Request.Path.StartsWithSegments("/health", StringComparison.OrdinalIgnoreCase))
                    return RateLimitPartition.GetNoLimiter("health");

                // Requests with no remote address all share the single "unknown" partition and its
                // one limit.
                var ip = context.Connection.RemoteIpAddress?.ToString() ?? "unknown";

                // With the defaults this allows 300 requests per 60 seconds, tracked in four
                // 15-second segments, and a segment's permits return 60 seconds after use. Because
                // QueueLimit is 0, the 301st request in a window is rejected at once instead of
                // waiting.
                return RateLimitPartition.GetSlidingWindowLimiter(ip, _ => new()
                {
                    PermitLimit = permitLimit,
                    Window = TimeSpan.FromSeconds(windowSeconds),
                    SegmentsPerWindow = 4,
                    QueueLimit = 0
                });
            });
        });

        // /health includes the Redis check registered here, alongside whatever the host adds by
        // default.
        builder.Services.AddHealthChecks().AddCheck<RennoRex.HealthChecks.RedisHealthCheck>("redis");
        builder.Services.AddHttpContextAccessor();

        // One CustomDomainCache instance serves both the CORS check and ICustomDomainRegistry. The
        // registry registration resolves that same object, so anything done through the registry
        // acts on the cache CORS reads.
        builder.Services.AddSingleton<CustomDomainCache>();
        builder.Services.AddSingleton<ICustomDomainRegistry>(sp => sp.GetRequiredService<CustomDomainCache>());
        builder.Services.AddSingleton<IAppCache, RedisAppCache>();
        builder.Services.AddSingleton<ISchoolSelectListCache, RedisSchoolSelectListCache>();
        builder.Services.AddSingleton<IPublicPlansCache, RedisPublicPlansCache>();
        builder.Services.AddSingleton<IPublicStatusCache, RedisPublicStatusCache>();
        builder.Services.AddSingleton<IPublicAssessPricingCache, RedisPublicAssessPricingCache>();
        builder.Services.AddSingleton<IAuthEpochService, RedisAuthEpochService>();
        builder.Services.AddSingleton<IMobileTokenService, MobileTokenService>();
        builder.Services.AddSingleton<ISchoolSelectionChallengeService, SchoolSelectionChallengeService>();
        builder.Services.AddSingleton<IPresenceTracker, RennoRex.Realtime.RedisPresenceTracker>();
        builder.Services.AddSingleton<INotificationBroadcaster, SignalRNotificationBroadcaster>();
        builder.Services.AddSingleton<ILoginLockoutService, RedisLoginLockoutService>();
        builder.Services.AddSingleton<IOtpResendThrottleService, RedisOtpResendThrottleService>();
        builder.Services.AddSingleton<IAssessDemoThrottle, RedisAssessDemoThrottle>();
        builder.Services.AddSingleton<IAssessGuessThrottle, RedisAssessGuessThrottle>();
        builder.Services.AddScoped<IAiRateLimiter, AiRateLimiter>();
        builder.Services.AddScoped<ITwoFactorService, RennoRex.TwoFactor.TwoFactorService>();
        // Replaces the default authorization policy provider. Each request's requirements are
        // offered to all four handlers registered below.
        builder.Services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        builder.Services.AddSingleton<IAuthorizationHandler, PermissionAuthorizationHandler>();
        builder.Services.AddSingleton<IAuthorizationHandler, AnyPermissionAuthorizationHandler>();
        builder.Services.AddSingleton<IAuthorizationHandler, FeatureAuthorizationHandler>();
        builder.Services.AddSingleton<IAuthorizationHandler, PlatformPermissionAuthorizationHandler>();
        // The filters are scoped, so each request gets its own instance. That lets a filter such
        // as ParentSubscriptionFilter take the request's scoped database context.
        builder.Services.AddScoped<SchoolSubscriptionFilter>();
        builder.Services.AddScoped<SchoolSetupFilter>();
        builder.Services.AddScoped<MandatoryTwoFactorFilter>();
        builder.Services.AddScoped<ParentSubscriptionFilter>();
        builder.Services.AddScoped<AssessSubscriptionFilter>();
        // Files are kept on local disk. The static file middleware below serves them from
        // LocalFileStorageSettings.RootPath.
        builder.Services.AddScoped<IFileStorageService, ZalraNex.FileStorage.LocalFileStorageService>();

        // ValidationFilter is added as a global filter, so it runs around every MVC action.
        builder.Services.AddMvc(options => options.Filters.Add<ValidationFilter>())
            .AddJsonOptions(options =>
            {
                // Enums in JSON bodies and responses are read and written as their names rather
                // than as numbers.
                options.JsonSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
                options.JsonSerializerOptions.Converters.Add(new RalleTo.Application.Common.Json.NullableIntFromStringConverter());
            });
        builder.Services.AddOpenApi();

        builder.Services.AddResponseCompression(options =>
        {
            // Compression over HTTPS is off by default and is switched on here. Brotli is listed
            // before Gzip, and both use the fastest level to keep CPU cost per response low.
            options.EnableForHttps = true;
            options.Providers.Add<BrotliCompressionProvider>();
            options.Providers.Add<GzipCompressionProvider>();
            // Problem-details JSON is added to the default list of compressible types.
            options.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(new[]
            {
                "application/problem+json"
            });
        });
        builder.Services.Configure<BrotliCompressionProviderOptions>(options => options.Level = System.IO.Compression.CompressionLevel.Fastest);
        builder.Services.Configure<GzipCompressionProviderOptions>(options => options.Level = System.IO.Compression.CompressionLevel.Fastest);

        // Session cookies, one scheme per audience.
        builder.Services
            .AddAuthentication(AuthSchemes.School)
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                AuthSchemes.School,
                o => o.CookieName = "renvovex.desk")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                AuthSchemes.Platform,
                o => o.CookieName = "renvovex.console")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                AuthSchemes.Parent,
                o => o.CookieName = "renvovex.portal")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                AuthSchemes.Group,
                o => o.CookieName = "renvovex.group")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                AuthSchemes.Assess,
                o => o.CookieName = "renvovex.assess");

        // When no Turnstile secret key is configured, any bypass value is cleared in two places,
        // the configuration and the bound options.
        var turnstileSecret = builder.Configuration.GetSection(TurnstileSettings.SectionName)["SecretKey"];
        if (string.IsNullOrWhiteSpace(turnstileSecret))
        {
            builder.Configuration[$"{TurnstileSettings.SectionName}:BypassSecret"] = null;
            // PostConfigure runs after every Configure call, so this null wins over any value
            // bound from configuration.
            builder.Services.PostConfigure<TurnstileSettings>(s => s.BypassSecret = null);
        }

        // No services can be registered after Build. Everything below resolves services or adds
        // middleware.
        var app = builder.Build();
        // Fills the variable the CORS predicate captured. Requests are not served until RunAsync,
        // so the predicate sees the cache from the first request on.
        customDomains = app.Services.GetRequiredService<CustomDomainCache>();
        // Awaited before the pipeline is set up, so an exception here stops startup.
        await RennoRex.Startup.AppInformationInitializer.InitializeAsync(app.Services, app.Logger);

        // Prewarm custom-domain cache so CORS sees custom domains dynamically
        {
            // AppDbContext is scoped, so it is taken from a scope that is disposed when this block
            // ends.
            using var prewarmScope = app.Services.CreateScope();
            var db = prewarmScope.ServiceProvider.GetRequiredService<ZalraNex.Database.AppDbContext>();
            var cache = prewarmScope.ServiceProvider.GetRequiredService<RennoRex.Caching.CustomDomainCache>();
            // School domains go through the normal query filters, while parent domains use
            // IgnoreQueryFilters, so parent domains on rows those filters would hide are still
            // loaded. App:Host is passed along with both lists.
            await cache.PrewarmAsync(
                db.Schools.AsNoTracking().Where(s => s.Domain != null).Select(s => s.Domain!),
                db.Schools.IgnoreQueryFilters().AsNoTracking().Where(p => p.ParentDomain != null).Select(p => p.ParentDomain!),
                app.Configuration["App:Host"]);
        }

        // Pick up forwarded client IP, host, and scheme from the reverse proxy: one on loopback or
        // in ForwardedHeaders:KnownNetworks (e.g. Cloudflare's ranges); other callers' headers are ignored.
        var forwardedOptions = new ForwardedHeadersOptions
        {
            ForwardedHeaders = ForwardedHeaders.XForwardedFor
                             | ForwardedHeaders.XForwardedProto
                             | ForwardedHeaders.XForwardedHost
        };
        // Each KnownIPNetworks entry is parsed as a network in CIDR form. A malformed entry throws
        // here and stops startup.
        foreach (var network in app.Configuration.GetSection("ForwardedHeaders:KnownNetworks").Get<string[]>() ?? [])
            forwardedOptions.KnownIPNetworks.Add(System.Net.IPNetwork.Parse(network));
        // Added first so every later middleware, logging and rate limiting included, sees the
        // forwarded scheme, host and client address.
        app.UseForwardedHeaders(forwardedOptions);

        // Use Cloudflare's CF-Connecting-IP as the client address when it holds a valid IP and the
        // request came through a known proxy. Applied after UseForwardedHeaders so it takes precedence
        // over X-Forwarded-For.
        app.Use(async (context, next) =>
        {
            // Only the first CF-Connecting-IP value is read, and any further values are ignored.
            var cfIp = context.Request.Headers["CF-Connecting-IP"].FirstOrDefault();
            // An IPv4 address carried in IPv6 form (::ffff:a.b.c.d) is mapped back to plain IPv4
            // so it can match IPv4 proxy and network entries.
            var peer = context.Connection.RemoteIpAddress is { IsIPv4MappedToIPv6: true } mapped
                ? mapped.MapToIPv4() : context.Connection.RemoteIpAddress;
            // Three conditions must all hold: there is a peer address, the peer is among the known
            // proxies or networks, and the header parses as an IP after trimming. Otherwise the
            // address is left as it stands.
            if (peer is not null
                && (forwardedOptions.KnownProxies.Contains(peer) || forwardedOptions.KnownIPNetworks.Any(n => n.Contains(peer)))
                && !string.IsNullOrWhiteSpace(cfIp) &&
                System.Net.IPAddress.TryParse(cfIp.Trim(), out var parsed))
            {
                context.Connection.RemoteIpAddress = parsed;
            }

            await next();
        });

        app.Use(async (context, next) =>
        {
            // Uses the current Activity's id when one is running, and ASP.NET Core's request
            // identifier otherwise. It stays in the log context until the rest of the pipeline
            // returns, so every log event of the request carries it.
            var traceId = Activity.Current?.Id ?? context.TraceIdentifier;
            using (Serilog.Context.LogContext.PushProperty("TraceId", traceId))
            {
                await next();
            }
        });

        // Global exception handling: logs the exception and returns a generic JSON error.
        app.UseExceptionHandler(errorApp =>
        {
            errorApp.Run(async context =>
            {
                var exceptionFeature = context.Features.Get<IExceptionHandlerFeature>();
                var ex = exceptionFeature?.Error;

                // The feature can be missing. Then nothing is logged, but the same 500 body is
                // still written.
                if (ex is not null)
                {
                    var logger = context.RequestServices.GetRequiredService<ILogger<Program>>();
                    logger.LogError(ex, "Unhandled exception for {Method} {Path}",
                        context.Request.Method, context.Request.Path);
                }

                // Every unhandled exception gets the same 500 with the same text in both message
                // and errors, so a client reading either field shows it. No exception detail is
                // written to the response.
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsJsonAsync(new
                {
                    message = "Something went wrong. Please try again.",
                    errors = new[] { "Something went wrong. Please try again." }
                });
            });
        });

        // Everything added after this point can have its response compressed, static files and
        // endpoints included.
        app.UseResponseCompression();
        // Writes one summary event per completed request, carrying method, path, status and
        // elapsed time.
        app.UseSerilogRequestLogging(options =>
        {
            options.EnrichDiagnosticContext = (diagnosticContext, httpContext) =>
            {
                // Log the resolved client IP (CF-Connecting-IP rewritten above).
                diagnosticContext.Set(
                    "RemoteIp",
                    httpContext.Connection.RemoteIpAddress?.ToString());
            };
        });
        // Placed after the address rewriting, so partitions key on the resolved client address. It
        // also comes before static files and endpoints, so requests for those count against the
        // limit too.
        app.UseRateLimiter();

        // Files kept by LocalFileStorageService are served from its folder under its public URL prefix.
        var localStorage = app.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<LocalFileStorageSettings>>().Value;
        // Directory.CreateDirectory creates the storage root if it is missing and returns it
        // either way, so an empty deployment does not fail here, and FullName turns a relative
        // root into an absolute path. These files are served before CORS and authentication run,
        // so no sign-in is checked for them.
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Directory.CreateDirectory(localStorage.RootPath).FullName),
            RequestPath = localStorage.PublicBaseUrl,
        });

        // /files serves public assets; every other response is marked "no-store".
        app.UseWhen(
            ctx => !ctx.Request.Path.StartsWithSegments("/files", StringComparison.OrdinalIgnoreCase),
            branch =>
            {
                // Paths under /files never reach this branch. The header is set before next(), so
                // it is in place before the response starts.
                branch.Use(async (context, next) =>
                {
                    context.Response.Headers.CacheControl = "no-store";
                    await next();
                });
            });

        // CORS comes before authentication and authorization, so preflight requests are answered
        // without needing a session cookie.
        app.UseCors("RenvovexCors");
        app.UseAuthentication();
        app.UseAuthorization();

        // The health endpoint needs no sign-in and gets the named CORS policy explicitly.
        app.MapHealthChecks("/health").AllowAnonymous().RequireCors("RenvovexCors");
        app.MapControllers();
        app.MapStaticAssets();
        // Each hub is mapped with the same named CORS policy, so browser connections from allowed
        // origins can send their cookies.
        app.MapHub<SchoolHub>("/hubs/school").RequireCors("RenvovexCors");
        app.MapHub<ParentHub>("/hubs/parent").RequireCors("RenvovexCors");
        app.MapHub<PlatformHub>("/hubs/platform").RequireCors("RenvovexCors");

        // The OpenAPI document is exposed only in the Development environment.
        if (builder.Environment.IsDevelopment())
        {
            app.MapOpenApi();
        }

        // Whether a request may open the dashboard at /jobs is decided by
        // HangfireDashboardAuthorizationFilter.
        app.UseHangfireDashboard(
            "/jobs",
            new DashboardOptions
            {
                Authorization = [new HangfireDashboardAuthorizationFilter()],
                DashboardTitle = "Renvovex — background jobs"
            }
        );

        // The outer catch covers failures outside Register, such as resolving the job services or
        // reading the settings. Startup then carries on without registering the schedule.
        try
        {
            var jobsLogger = app.Services.GetRequiredService<ILogger<Program>>();
            var recurringJobs = app.Services.GetRequiredService<IRecurringJobManager>();
            // The interval settings default to 5 minutes, 5 minutes, 24 hours and 24 hours when
            // they are not configured.
            var scanIntervalMinutes = app.Configuration.GetValue<int>("PlatformHealthCheck:ScanIntervalMinutes", 5);
            var statusPageEvaluatorIntervalMinutes = app.Configuration.GetValue<int>("StatusPageEvaluator:IntervalMinutes", 5);
            var billGenerationIntervalHours = app.Configuration.GetValue<int>("BillGenerationJob:IntervalHours", 24);
            var fileCleanupIntervalHours = app.Configuration.GetValue<int>("FileCleanupJob:IntervalHours", 24);

            // Every job goes through this wrapper, so a failure is logged for that job id and the
            // remaining jobs still register.
            void Register(string jobId, Action register)
            {
                try { register(); }
                catch (Exception ex)
                {
                    // Registration can fail when several instances start at once against the
                    // same Hangfire storage. Log and continue, keeping the existing schedule.
                    jobsLogger.LogWarning(ex, "Failed to register recurring job '{JobId}' - likely lock contention with a concurrent deploy; leaving the existing schedule in place.", jobId);
                }
            }

            // AddOrUpdate with a fixed id replaces any existing schedule under that id, so a
            // redeploy updates the job rather than adding a second copy. Math.Max keeps the minute
            // step at 1 or more, so 0 or a negative value runs every minute. A step that does not
            // divide 60, such as 7, runs at :00, :07 through :56 and then :00 again, leaving a
            // 4-minute gap.
            Register(
                "platform-health-check",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.PlatformHealthCheckJob>(
                "platform-health-check",
                job => job.RunAsync(CancellationToken.None),
                $"*/{Math.Max(scanIntervalMinutes, 1)} * * * *"));
            Register(
                "status-page-evaluator",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.StatusPageEvaluatorJob>(
                "status-page-evaluator",
                job => job.RunAsync(CancellationToken.None),
                $"*/{Math.Max(statusPageEvaluatorIntervalMinutes, 1)} * * * *"));
            // IntervalHoursToCron turns the hour setting into a cron expression, and the default
            // of 24 gives a daily run.
            Register(
                "bill-generation",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.BillGenerationJob>(
                "bill-generation",
                job => job.RunAsync(CancellationToken.None),
                IntervalHoursToCron(billGenerationIntervalHours)));
            Register(
                "file-cleanup",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.FileCleanupJob>(
                    "file-cleanup",
                    job => job.RunAsync(CancellationToken.None),
                    IntervalHoursToCron(fileCleanupIntervalHours)));
            Register(
                "sms-balance-check",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SmsBalanceCheckJob>(
                    "sms-balance-check",
                    job => job.RunAsync(CancellationToken.None),
                    Cron.Hourly()));
            Register(
                "subscription-invoice-job",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SubscriptionInvoiceJob>(
                    "subscription-invoice-job",
                    job => job.RunAsync(CancellationToken.None),
                    // Daily 11:00 and 17:00 UTC.
                    "0 11,17 * * *"));
            Register(
                "subscription-status-enforcer",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SubscriptionStatusEnforcerJob>(
                    "subscription-status-enforcer",
                    job => job.RunAsync(CancellationToken.None),
                    // Every 2 hours.
                    "0 */2 * * *"));
            Register(
                "fee-balance-audit",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.FeeBalanceAuditJob>(
                    "fee-balance-audit",
                    job => job.RunAsync(CancellationToken.None),
                    // Every 4 hours at :00.
                    "0 */4 * * *"));
            Register(
                "school-wallet-reconciliation",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SchoolWalletReconciliationJob>(
                    "school-wallet-reconciliation",
                    job => job.RunAsync(CancellationToken.None),
                    // Every 4 hours.
                    "0 */4 * * *"));
            Register(
                "subscription-invoice-reminders",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SubscriptionInvoiceReminderJob>(
                    "subscription-invoice-reminders",
                    job => job.RunAsync(CancellationToken.None),
                    "0 11,17 * * *"));
            Register(
                "onboarding-invoice-reminders",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.OnboardingInvoiceReminderJob>(
                    "onboarding-invoice-reminders",
                    job => job.RunAsync(CancellationToken.None),
                    "0 11,17 * * *"));
            Register(
                "assess-billing",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.AssessBillingJob>(
                    "assess-billing",
                    job => job.RunAsync(CancellationToken.None),
                    "0 9,15 * * *"));
            // Each five-minute job below has its own registration, so one failing to register does
            // not stop the others.
            Register(
                "assess-payments",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.AssessPaymentJob>(
                    "assess-payments",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "assess-bookings",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.AssessBookingJob>(
                    "assess-bookings",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "assess-invoices",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.AssessInvoiceJob>(
                    "assess-invoices",
                    job => job.RunAsync(CancellationToken.None),
                    "0 8 * * *"));
            Register(
                "assess-sitting-bin",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.AssessSittingBinJob>(
                    "assess-sitting-bin",
                    job => job.RunAsync(CancellationToken.None),
                    Cron.Daily()));
            Register(
                "hubtel-commission-invoice-job",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.HubtelCommissionInvoiceJob>(
                    "hubtel-commission-invoice-job",
                    job => job.RunAsync(CancellationToken.None),
                    Cron.Weekly()));
            Register(
                "hubtel-commission-enforcement",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.HubtelCommissionEnforcementJob>(
                    "hubtel-commission-enforcement",
                    job => job.RunAsync(CancellationToken.None),
                    Cron.Daily()));
            Register(
                "hubtel-status-check",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.HubtelStatusCheckJob>(
                    "hubtel-status-check",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "paystack-fee-status-check",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.PaystackFeeStatusCheckJob>(
                    "paystack-fee-status-check",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "inventory-order-expiry",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.InventoryOrderExpiryJob>(
                    "inventory-order-expiry",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "hubtel-disbursement-status-check",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.HubtelDisbursementStatusCheckJob>(
                    "hubtel-disbursement-status-check",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "paystack-transfer-status-check",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.PaystackTransferStatusCheckJob>(
                    "paystack-transfer-status-check",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "payroll-reminder",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.PayrollReminderJob>(
                    "payroll-reminder",
                    job => job.RunAsync(CancellationToken.None),
                    "0 8 * * *"));
            Register(
                "payroll-auto-disburse",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.PayrollAutoDisburseJob>(
                    "payroll-auto-disburse",
                    job => job.RunAsync(CancellationToken.None),
                    "0 9 * * *"));
            Register(
                "payroll-low-balance-check",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.PayrollLowBalanceCheckJob>(
                    "payroll-low-balance-check",
                    job => job.RunAsync(CancellationToken.None),
                    "30 9 * * *"));
            Register(
            "school-sms-low-balance-check",
            () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SchoolSmsLowBalanceCheckJob>(
                "school-sms-low-balance-check",
                job => job.RunAsync(CancellationToken.None),
                "45 9 * * *"));
            Register(
                "active-users-recalc",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.ActiveUsersRecalcJob>(
                    "active-users-recalc",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "timetable-class-reminder",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.TimetableClassReminderJob>(
                    "timetable-class-reminder",
                    job => job.RunAsync(CancellationToken.None),
                    "*/5 * * * *"));
            Register(
                "expired-record-cleanup",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.ExpiredRecordCleanupJob>(
                    "expired-record-cleanup",
                    job => job.RunAsync(CancellationToken.None),
                    // Daily at 03:15 UTC.
                    "15 3 * * *"));
            // This job's RunAsync takes a boolean before the token, and false is passed on every
            // scheduled run.
            Register(
                "school-nightly-maintenance",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SchoolNightlyMaintenanceJob>(
                    "school-nightly-maintenance",
                    job => job.RunAsync(false, CancellationToken.None),
                    // Daily 23:00 UTC.
                    "0 23 * * *"));
            Register(
                "school-deletion-reminders",
                () => recurringJobs.AddOrUpdate<RennoRex.Jobs.SchoolDeletionReminderJob>(
                    "school-deletion-reminders",
                    job => job.RunAsync(CancellationToken.None),
                    Cron.Daily()));
        }
        catch (Exception ex)
        {
            app.Services.GetRequiredService<ILogger<Program>>().LogWarning(ex, "Failed to register recurring Hangfire jobs");
        }

        // Blocks until the host shuts down. Everything above runs once per process start.
        await app.RunAsync();
    }

    internal static string IntervalHoursToCron(int hours)
        => hours < 24 ? $"0 */{Math.Max(hours, 1)} * * *" : Cron.Daily();
}
