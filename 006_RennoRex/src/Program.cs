using System.Diagnostics;
using System.Threading.RateLimiting;
using Hangfire;
using Hangfire.PostgreSql;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.EntityFrameworkCore;
using RennoRex.Authorization;
using RennoRex.Caching;
using RennoRex.Filters;
using RennoRex.Hubs;
using RennoRex.Hubtel;
using RennoRex.Hubtel.Webhooks;
using RennoRex.Jobs;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformAdmins;
using RalleTo.Application.PaymentGateways;
using RalleTo.Application.Schools;
using ZalraNex.Database;
using ZalraNex.EmailSecurity;
using ZalraNex.FileStorage;
using EvvoRix.Turnstile;
using Serilog;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // --- Serilog ---
        builder.Host.UseSerilog((context, services, loggerConfig) =>
        {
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

        var appHost = (builder.Configuration["App:Host"] ?? "localhost").ToLowerInvariant();
        var consoleHost = (builder.Configuration["Console:Host"] ?? "localhost").ToLowerInvariant();
        var parentHost = (builder.Configuration["Parent:Host"] ?? "localhost").ToLowerInvariant();
        var customDomains = builder.Services.BuildServiceProvider().GetRequiredService<CustomDomainCache>();

        var redisConnection = builder.Configuration.GetConnectionString("Redis")
            ?? "localhost:6379";

        var connectionString = builder.Configuration.GetConnectionString("DefaultConnection")
            ?? throw new InvalidOperationException("Connection string 'DefaultConnection' not found.");

        // --- Services ---
        builder.Services.AddCors(options =>
        {
            options.AddPolicy("RenvovexCors", policy =>
            {
                policy.SetIsOriginAllowed(origin =>
                {
                    if (allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
                        return true;
                    if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri))
                        return false;
                    if (string.Equals(uri.Host, appHost, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(uri.Host, consoleHost, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(uri.Host, parentHost, StringComparison.OrdinalIgnoreCase))
                        return true;
                    return customDomains?.IsKnownDomain(uri.Host) ?? false;
                })
                .AllowAnyHeader()
                .AllowAnyMethod()
                .AllowCredentials();
            });
        });
        builder.Services.AddSignalR().AddStackExchangeRedis(redisConnection, options =>
        {
            options.Configuration.ChannelPrefix =
                StackExchange.Redis.RedisChannel.Literal(
                    builder.Configuration["SignalR:RedisChannelPrefix"]
                    ?? $"renvovex-signalr-{builder.Environment.EnvironmentName}");
        });
        builder.Services.AddSingleton<StackExchange.Redis.IConnectionMultiplexer>(_ =>
        {
            var connectionOptions = StackExchange.Redis.ConfigurationOptions.Parse(redisConnection);
            connectionOptions.AbortOnConnectFail = false;
            return StackExchange.Redis.ConnectionMultiplexer.Connect(connectionOptions);
        });

        builder.Services.AddHangfire(config =>
        {
            config.UsePostgreSqlStorage(options =>
            {
                options.UseNpgsqlConnection(connectionString);
            });
        });

        builder.Services.AddHangfireServer(options =>
        {
            options.ServerName = $"{Environment.MachineName}:default";
            options.Queues = new[] { "default" };
        });

        builder.Services.AddHangfireServer(options =>
        {
            options.ServerName = $"{Environment.MachineName}:sms";
            options.Queues = new[] { "sms" };
            options.WorkerCount = builder.Configuration.GetValue<int>("Hangfire:SmsWorkerCount", 2);
        });

        builder.Services.AddRateLimiter(options =>
        {
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;

            var permitLimit = builder.Configuration.GetValue<int>("RateLimiting:PermitLimit", 300);
            var windowSeconds = builder.Configuration.GetValue<int>("RateLimiting:WindowSeconds", 60);

            options.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, string>(context =>
            {
                if (context.Request.Path.StartsWithSegments("/health", StringComparison.OrdinalIgnoreCase))
                    return RateLimitPartition.GetNoLimiter("health");

                var ip = context.Connection.RemoteIpAddress?.ToString() ?? "unknown";

                return RateLimitPartition.GetSlidingWindowLimiter(ip, _ => new()
                {
                    PermitLimit = permitLimit,
                    Window = TimeSpan.FromSeconds(windowSeconds),
                    SegmentsPerWindow = 4,
                    QueueLimit = 0
                });
            });
        });

        builder.Services.AddHealthChecks();
        builder.Services.AddHttpContextAccessor();

        builder.Services.AddSingleton<ICustomDomainRegistry>(sp => sp.GetRequiredService<CustomDomainCache>());

        builder.Services.AddScoped<IPlatformUserResolver, CookiePlatformUserResolver>();
        builder.Services.AddSingleton<SessionClaimsTransformation>();

        builder.Services.AddScoped<TenantResolver>();
        builder.Services.AddSingleton<RennoRex.Telemetry.FrontendErrorCounter>();
        builder.Services.AddSingleton<ZalraNex.EmailSecurity.IEmailSecurityMetricsWriter, RennoRex.Telemetry.EmailSecurityMetricsWriter>();
        builder.Services.AddSingleton<IEmailSecurityService, EmailSecurityService>();
        builder.Services.AddScoped<RennoRex.Tenant.ITenantContextSource, RennoRex.Tenant.HttpContextTenantSource>();
        builder.Services.AddScoped<RennoRex.Tenant.RequestTenantContext>();
        builder.Services.AddScoped<RennoRex.Tenant.SchoolAccessResolver>();
        builder.Services.AddScoped<RennoRex.Tenant.SchoolAuthorizationFilter>();
        builder.Services.AddScoped<IFileStorageService, ZalraNex.FileStorage.LocalFileStorageService>();
        builder.Services.AddScoped<RalleTo.Application.PaystackIntegration.IPaystackClientFactory, RennoRex.PaystackIntegration.PaystackClientFactory>();
        builder.Services.AddScoped<RalleTo.Application.PaystackIntegration.ICurrentClient, RennoRex.PaystackIntegration.CachedPaystackCurrentClient>();
        builder.Services.AddScoped<IHubtelCommissionSettingsService, HubtelCommissionSettingsService>();
        builder.Services.AddHttpClient<IHubtelCommissionHttpClient, HubtelCommissionHttpClient>();
        builder.Services.AddScoped<IHubtelCommissionInvoiceGenerator, HubtelCommissionInvoiceGenerator>();
        builder.Services.AddScoped<IHubtelOperationStateMachine, HubtelOperationStateMachine>();
        builder.Services.AddScoped<IHubtelStatusCheckOrchestrator, HubtelStatusCheckOrchestrator>();
        builder.Services.AddScoped<HubtelDisbursementStatusUpdater>();

        builder.Services.AddScoped<IHubtelCommissionEnforcement, HubtelCommissionEnforcementService>();
        builder.Services.AddHttpClient<HubtelAccountBalanceHttpClient>();

        builder.Services.AddMvc(options => options.Filters.Add<ValidationFilter>())
            .AddJsonOptions(options =>
            {
                options.JsonSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
                options.JsonSerializerOptions.Converters.Add(new RalleTo.Application.Common.Json.NullableIntFromStringConverter());
            });
        builder.Services.AddOpenApi();

        builder.Services.AddResponseCompression(options =>
        {
            options.EnableForHttps = true;
            options.Providers.Add<BrotliCompressionProvider>();
            options.Providers.Add<GzipCompressionProvider>();
            options.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(new[]
            {
                "application/problem+json"
            });
        });
        builder.Services.Configure<BrotliCompressionProviderOptions>(options => options.Level = System.IO.Compression.CompressionLevel.Fastest);
        builder.Services.Configure<GzipCompressionProviderOptions>(options => options.Level = System.IO.Compression.CompressionLevel.Fastest);

        // Session cookies, one scheme per audience.
        builder.Services
            .AddAuthentication(SessionAuthenticationConstants.SessionScheme)
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                SessionAuthenticationConstants.NewDeskSessionScheme,
                o => o.CookieName = "renvovex.desk")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                SessionAuthenticationConstants.NewConsoleSessionScheme,
                o => o.CookieName = "renvovex.console")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                SessionAuthenticationConstants.NewPortalSessionScheme,
                o => o.CookieName = "renvovex.portal")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                SessionAuthenticationConstants.NewGroupSessionScheme,
                o => o.CookieName = "renvovex.group")
            .AddScheme<SessionAuthenticationOptions, SessionAuthenticationHandler>(
                SessionAuthenticationConstants.NewAssessSessionScheme,
                o => o.CookieName = "renvovex.assess");

        builder.Services.AddScoped<IResult2FAGate, Result2FAGate>();
        builder.Services.AddScoped<IFeeSettingsService, FeeSettingsService>();
        builder.Services.AddSingleton<ZalraNex.Providers.ProviderCatalog.IProviderCatalogCache, RennoRex.Caching.ProviderCatalogCache>();
        builder.Services.AddScoped<ZalraNex.Providers.ProviderCatalog.IProviderCatalog, ZalraNex.Providers.ProviderCatalog.DbProviderCatalog>();
        builder.Services.AddSingleton<ITurnstileVerifier, TurnstileVerifier>();
        builder.Services.Configure<TurnstileSettings>(
            builder.Configuration.GetSection(TurnstileSettings.SectionName));

        var turnstileSecret = builder.Configuration.GetSection(TurnstileSettings.SectionName)["Secret"];
        if (string.IsNullOrWhiteSpace(turnstileSecret))
        {
            builder.Configuration[$"{TurnstileSettings.SectionName}:BypassSecret"] = null;
            builder.Services.PostConfigure<TurnstileSettings>(s => s.BypassSecret = null);
        }

        var app = builder.Build();

        // Prewarm custom-domain cache so CORS and DomainRouting both see custom domains dynamically
        {
            using var prewarmScope = app.Services.CreateScope();
            var db = prewarmScope.ServiceProvider.GetRequiredService<ZalraNex.Database.AppDbContext>();
            var cache = prewarmScope.ServiceProvider.GetRequiredService<RennoRex.Caching.CustomDomainCache>();
            await cache.PrewarmAsync(
                db.Schools.AsNoTracking().Where(s => s.CustomDomain != null).Select(s => s.CustomDomain!),
                db.Portals.IgnoreQueryFilters().AsNoTracking().Where(p => p.CustomDomain != null).Select(p => p.CustomDomain!),
                app.Configuration["App:Host"]);
        }

        // Pick up forwarded client IP, host, and scheme from the reverse proxy.
        // The known network and proxy lists are cleared so the forwarded values are applied.
        var forwardedOptions = new ForwardedHeadersOptions
        {
            ForwardedHeaders = ForwardedHeaders.XForwardedFor
                             | ForwardedHeaders.XForwardedProto
                             | ForwardedHeaders.XForwardedHost
        };
        forwardedOptions.KnownNetworks.Clear();
        forwardedOptions.KnownProxies.Clear();
        app.UseForwardedHeaders(forwardedOptions);

        // Use Cloudflare's CF-Connecting-IP as the client address when it holds a valid IP.
        // Applied after UseForwardedHeaders so it takes precedence over X-Forwarded-For.
        app.Use(async (context, next) =>
        {
            var cfIp = context.Request.Headers["CF-Connecting-IP"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(cfIp) &&
                System.Net.IPAddress.TryParse(cfIp.Trim(), out var parsed))
            {
                context.Connection.RemoteIpAddress = parsed;
            }

            await next();
        });

        app.Use(async (context, next) =>
        {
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

                if (ex is not null)
                {
                    var logger = context.RequestServices.GetRequiredService<ILogger<Program>>();
                    logger.LogError(ex, "Unhandled exception for {Method} {Path}",
                        context.Request.Method, context.Request.Path);
                }

                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsJsonAsync(new
                {
                    message = "Something went wrong. Please try again.",
                    errors = new[] { "Something went wrong. Please try again." }
                });
            });
        });

        app.UseResponseCompression();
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
        app.UseRateLimiter();

        // /files serves public assets; every other response is marked "no-store".
        app.UseWhen(
            ctx => !ctx.Request.Path.StartsWithSegments("/files", StringComparison.OrdinalIgnoreCase),
            branch =>
            {
                branch.Use(async (context, next) =>
                {
                    context.Response.Headers.CacheControl = "no-store";
                    await next();
                });
            });

        app.UseCors("RenvovexCors");
        app.UseTenantKeepaliveProbes();
        app.UseWebAppDomainRouting();
        app.UseForgedHostGate();
        app.UseAuthentication();
        app.UsePortalSubscriptionFetchLockGuard();
        app.UseRoleVersionGuard();
        app.UseActiveSchoolGuard();
        app.UseSsoGrants();
        app.UseAuthorization();

        app.MapHealthChecks("/health").AllowAnonymous().RequireCors("RenvovexCors");
        app.MapControllers();
        app.MapStaticAssets();
        app.MapHub<VerificationHub>("/hubs/verification").AllowAnonymous().RequireCors("RenvovexCors");
        app.MapHub<HrmSettingsHub>("/hubs/hrm-settings").RequireAuthorization("SchoolStaff").RequireCors("RenvovexCors");

        if (builder.Environment.IsDevelopment())
        {
            app.MapOpenApi();
        }

        app.UseHangfireDashboard(
            "/jobs",
            new DashboardOptions
            {
                Authorization = [new NetworkAuthorizationFilter(app.Configuration)],
                DashboardTitle = "Renvovex — background jobs"
            }
        );

        try
        {
            var jobsLogger = app.Services.GetRequiredService<ILogger<Program>>();
            var recurringJobs = app.Services.GetRequiredService<IRecurringJobManager>();
            var scanIntervalMinutes = app.Configuration.GetValue<int>("PlatformHealthCheck:ScanIntervalMinutes", 5);
            var statusPageEvaluatorIntervalMinutes = app.Configuration.GetValue<int>("StatusPageEvaluator:IntervalMinutes", 5);
            var billGenerationIntervalHours = app.Configuration.GetValue<int>("BillGenerationJob:IntervalHours", 24);
            var fileCleanupIntervalHours = app.Configuration.GetValue<int>("FileCleanupJob:IntervalHours", 24);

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

        await app.RunAsync();
    }

    internal static string IntervalHoursToCron(int hours)
        => hours < 24 ? $"0 */{Math.Max(hours, 1)} * * *" : Cron.Daily();
}
