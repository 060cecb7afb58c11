using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using FluentValidation;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using RennoRex.Authorization;
using RennoRex.Caching;
using RennoRex.Controllers.School;
using RennoRex.Filters;
using RalleTo;
using RalleTo.Application.Activity;
using RalleTo.Application.AI;
using RalleTo.Application.Announcements;
using RalleTo.Application.ClassRooms;
using RalleTo.Application.Common;
using RalleTo.Application.Common.Json;
using RalleTo.Application.Identity;
using RalleTo.Application.PushNotifications;
using ZenbeZo.Core.Data;
using EvvoRix.AI;
using EvvoRix.Email;
using EvvoRix.Payments;
using EvvoRix.Push;
using EvvoRix.Sms;
using EvvoRix.WhatsApp;
using QuestPDF.Infrastructure;

namespace ZenbeZo.Host;

/// <summary>
/// Puts the online school portal's own services, validators and MVC wiring
/// into the host, and swaps the online services for local or offline ones.
/// </summary>
/// <remarks>
/// MVC discovers controllers by scanning its parts, so the parts are cleared
/// and the single application part this host chooses is added in their place.
/// </remarks>
public static class LiteSchoolApi
{
	public static void Add(IServiceCollection services)
	{
		// This is set once at registration, before any document is built.
		QuestPDF.Settings.License = LicenseType.Professional;

		services.AddApplication();
		// The portal's services ask for the application context, and here they get the same scoped
		// local database context.
		services.AddScoped<IApplicationDbContext>(sp => sp.GetRequiredService<LiteDbContext>());

		services.AddSingleton<IAuthEpochService, LocalAuthEpochService>();
		services.AddSingleton<ISchoolSelectListCache, LocalSelectListCache>();
		services.AddSingleton<IAppCache, LocalAppCache>();
		services.AddSingleton<IFileStorageService, LocalFileStorage>();
		services.AddScoped<INotificationBroadcaster, NoNotificationBroadcaster>();
		services.AddSingleton<IHubtelDisbursementService, OfflineHubtel>();
		services.AddSingleton<ISmsService, OfflineSms>();
		services.AddSingleton<IEmailSender, OfflineEmail>();
		services.AddSingleton<IPushSender, OfflinePush>();
		services.AddScoped<IActivityPushService, NoActivityPush>();
		services.AddScoped<IPushDeviceService, NoPushDevices>();
		services.AddScoped<IAnnouncementService, NoPortalAnnouncements>();
		services.AddSingleton<IWhatsAppService, OfflineWhatsApp>();
		services.AddSingleton<IAiCompletionClient, OfflineAi>();
		services.AddSingleton<IAiRateLimiter, OfflineAiRateLimiter>();
		services.AddSingleton<LocalBackgroundJobClient>();
		services.AddSingleton<IAppInformationService, LocalAppInformation>();
		// Both the concrete local job client and the Hangfire interface resolve to one shared
		// instance.
		services.AddSingleton<IBackgroundJobClient>(sp => sp.GetRequiredService<LocalBackgroundJobClient>());

		// The portal's permission and feature policies are resolved by these, so its controller
		// attributes keep working here.
		services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
		services.AddScoped<IAuthorizationHandler, PermissionAuthorizationHandler>();
		services.AddScoped<IAuthorizationHandler, AnyPermissionAuthorizationHandler>();
		services.AddScoped<IAuthorizationHandler, FeatureAuthorizationHandler>();

		services.AddScoped<SchoolSetupFilter>();
		services.AddScoped<SchoolSubscriptionFilter>();
		services.AddScoped<MandatoryTwoFactorFilter>();

		services.AddValidatorsFromAssemblyContaining<IClassRoomService>();

		// The global filters run on every action that is kept, including the filter that refuses
		// money routes.
		services.AddControllers(options =>
			{
				options.Filters.Add<ValidationFilter>();
				options.Filters.Add<FeeAuditFilter>();
				options.Filters.Add<TeacherScopeFilter>();
				options.Filters.Add<NoMoneyMovesFilter>();
			})
			.AddJsonOptions(options =>
			{
				options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
				options.JsonSerializerOptions.Converters.Add(new NullableIntFromStringConverter());
			})
			.ConfigureApplicationPartManager(manager =>
			{
				// Clearing the parts first stops the host's own assembly and any other referenced
				// assemblies from adding controllers; only the portal's controller assembly is
				// scanned.
				manager.ApplicationParts.Clear();
				manager.ApplicationParts.Add(new AssemblyPart(typeof(ClassRoomsController).Assembly));
				// Added after the default provider, so it removes from a list that has already
				// been filled.
				manager.FeatureProviders.Add(new OfferedControllersOnly());
			});
	}

	/// <summary>
	/// The slice of the school portal this edition keeps, by controller name.
	/// </summary>
	/// <remarks>
	/// Matched against the controller's type name, suffix included.
	/// </remarks>
	public static readonly string[] Offered = new[]
	{
		"ClassRoomsController",
		"AcademicYearsController",
		"TermsController",
		"SubjectsController",
		"StudentsController",
		"StaffController",
		"EnrollmentsController",

		"FeeCategoriesController",
		"FeeTemplatesController",
		"StudentBillsController",
		"FeePaymentsController",

		"AttendanceController",
		"GradingSystemsController",
		"AssessmentsController",
		"AssessmentWeightController",
		"RemarksController",

		"PayrollRunsController",
		"StaffPayrollProfileController",
		"SchoolStatutoryRatesController",
		"StaffLoansController",
		"StatutoryPaymentsController",
		"ExpenseCategoriesController",
		"ExpensesController",
		"InventoryController",

		"InventoryDispersalController",

		"TimetableController",

		"SchoolDashboardController",
		"SchoolDashboardChartsController",

		"SchoolProfileController",
		"SchoolSetupController",

		"SetupTemplatesController",
	};

	/// <summary>Answers only for controllers in <see cref="Offered"/>.</summary>
	private sealed class OfferedControllersOnly : IApplicationFeatureProvider<ControllerFeature>
	{
		/// <summary>
		/// Whatever is not listed in Offered never gets a route, so it answers as not found and is
		/// never refused by a filter.
		/// </summary>
		public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
		{
			// Remove rather than replace the whole list, so the action descriptors
			// the endpoint data source builds are the kept offers and nothing else.
			foreach (var c in feature.Controllers.Where(c => !Offered.Contains(c.Name)).ToList())
			{
				feature.Controllers.Remove(c);
			}
		}
	}
}

/// <summary>
/// Refuses the payroll routes that would send money or messages, and the
/// parent store routes of Inventory.
/// </summary>
internal sealed class NoMoneyMovesFilter : IResourceFilter
{
	// Matched against the end of the route template.
	private static readonly string[] BlockedEndings =
	{
		"/send", "/send/request-code",
		"/disburse-all", "/disburse-all/request-code",
		"/resend-payslip",
	};

	public void OnResourceExecuting(ResourceExecutingContext context)
	{
		// An action without an attribute route gets an empty template, which matches neither block
		// below.
		var template = context.ActionDescriptor.AttributeRouteInfo?.Template ?? "";

		// Payroll runs are kept, but the routes that pay out or send payslips are not.
		if (template.Contains("/payroll/", StringComparison.OrdinalIgnoreCase)
			&& BlockedEndings.Any(e => template.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
		{
			// Setting the result here stops the action and any later filters from running.
			context.Result = new NotFoundObjectResult(new
			{
				errors = new[]
				{
					"ZenbeZo records payments but does not send money or messages. Pay the person yourself, then mark the line as paid.",
				},
			});
			return;
		}

		// Parent store orders and listings belong to the online service.
		if (template.Contains("/inventory/orders", StringComparison.OrdinalIgnoreCase)
			|| (template.Contains("/inventory/", StringComparison.OrdinalIgnoreCase)
				&& template.EndsWith("/listing", StringComparison.OrdinalIgnoreCase)))
		{
			context.Result = new NotFoundObjectResult(new
			{
				errors = new[]
				{
					"Parent store orders are part of the online Renvovex, not ZenbeZo. Issue items to students and staff under Inventory.",
				},
			});
		}
	}

	public void OnResourceExecuted(ResourceExecutedContext context) { }
}

/// <summary>The online transfer tree never runs in Lite.</summary>
internal sealed class OfflineHubtel : IHubtelDisbursementService
{
	/// <summary>
	/// Every member throws, so any code path that reaches a transfer fails loudly and no money
	/// moves.
	/// </summary>
	private static NotSupportedException Never() =>
		new("ZenbeZo never sends money.");

	public Task<HubtelDisbursementResult> SendMoneyAsync(HubtelCredentials credentials, HubtelSendMoneyRequest request, CancellationToken cancellationToken = default) =>
		throw Never();

	public Task<HubtelDisbursementResult> SendToBankAsync(HubtelCredentials credentials, HubtelSendToBankRequest request, CancellationToken cancellationToken = default) =>
		throw Never();

	public Task<HubtelTransactionStatusData> CheckTransactionStatusAsync(HubtelCredentials credentials, string clientReference, CancellationToken cancellationToken = default) =>
		throw Never();

	public Task<HubtelBalanceQueryResult> GetCollectionBalanceAsync(HubtelCredentials credentials, CancellationToken cancellationToken = default) =>
		throw Never();

	public Task<HubtelBalanceQueryResult> GetDisbursementBalanceAsync(HubtelCredentials credentials, CancellationToken cancellationToken = default) =>
		throw Never();

	public Task<HubtelDisbursementResult> TransferToDisbursementAsync(HubtelCredentials credentials, HubtelBalanceTransferRequest request, CancellationToken cancellationToken = default) =>
		throw Never();

	public Task<HubtelTransferStatusData> CheckTransferStatusAsync(HubtelCredentials credentials, string clientReference, CancellationToken cancellationToken = default) =>
		throw Never();
}

/// <summary>Sessions are never revoked and the epochs never move.</summary>
internal sealed class LocalAuthEpochService : IAuthEpochService
{
	/// <summary>
	/// Fixed epochs of zero with no revocation, always available, mean a token never goes stale.
	/// </summary>
	public Task<AuthEpochSnapshot> GetAsync(string scheme, Guid userId, Guid? schoolId, Guid sessionId) =>
		Task.FromResult(new AuthEpochSnapshot(0, 0, SessionRevoked: false, Available: true));

	public Task<(long UserEpoch, long SchoolEpoch)> GetForIssueAsync(string scheme, Guid userId, Guid? schoolId) =>
		Task.FromResult((0L, 0L));

	public Task BumpUserAsync(string scheme, Guid userId) => Task.CompletedTask;
	public Task BumpSchoolAsync(Guid schoolId) => Task.CompletedTask;
	public Task RevokeSessionAsync(Guid sessionId) => Task.CompletedTask;
	public Task RevokeSessionsAsync(IEnumerable<Guid> sessionIds) => Task.CompletedTask;
}

/// <summary>
/// Never answers from the cache.
/// </summary>
/// <remarks>
/// The school portal caches its select lists for speed; here a miss is a
/// local database read, so this answers with a miss always.
/// </remarks>
internal sealed class LocalSelectListCache : ISchoolSelectListCache
{
	private readonly ConcurrentDictionary<(string Kind, Guid SchoolId), object> _items = new();

	/// <summary>
	/// Gets always return null, so every caller reads from the database.
	/// </summary>
	public Task<T?> GetAsync<T>(string kind, Guid schoolId, CancellationToken cancellationToken = default) where T : class =>
		Task.FromResult<T?>(null);

	public Task SetAsync<T>(string kind, Guid schoolId, T value, CancellationToken cancellationToken = default) where T : class
	{
		_items[(kind, schoolId)] = value;
		return Task.CompletedTask;
	}

	public Task InvalidateAsync(string kind, Guid schoolId, CancellationToken cancellationToken = default)
	{
		_items.TryRemove((kind, schoolId), out _);
		return Task.CompletedTask;
	}
}

/// <summary>
/// Keeps the caches the portal asks for, in this process.
/// </summary>
/// <remarks>
/// One instance, so a value set here is the same object a later get sees,
/// with no serialisation between. Keys under <c>dashboard:</c> are always a
/// miss, and an entry reads as a miss once its time to live has passed.
/// </remarks>
internal sealed class LocalAppCache : IAppCache
{

	private readonly ConcurrentDictionary<string, (object Value, DateTimeOffset ExpiresAt)> _items = new();

	public Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default)
	{
		// Dashboard keys are always answered as a miss.

		if (key.StartsWith("dashboard:", StringComparison.Ordinal))
		{
			// Dashboard figures are always computed fresh from the database.
			return Task.FromResult<T?>(default);
		}

		// Expiry is honoured against the clock, so an entry written with a
		// time-to-live reads as a miss once that time has passed rather than
		// living until <c>RemoveAsync</c>.
		if (_items.TryGetValue(key, out var hit) && hit.ExpiresAt > DateTimeOffset.UtcNow && hit.Value is T typed)
		{
			return Task.FromResult<T?>(typed);
		}

		return Task.FromResult<T?>(default);
	}

	public Task SetAsync<T>(string key, T value, TimeSpan ttl, CancellationToken cancellationToken = default)
	{
		// A null value is not stored, so it later reads as a miss.
		if (value is not null)
		{
			// The time to live is added to the clock when the value is set, so an entry set with a
			// ttl of 5 minutes at 10:00 reads as a miss from 10:05.
			_items[key] = (value, DateTimeOffset.UtcNow + ttl);
		}

		return Task.CompletedTask;
	}

	public Task RemoveAsync(string key, CancellationToken cancellationToken = default)
	{
		_items.TryRemove(key, out _);
		return Task.CompletedTask;
	}
}
