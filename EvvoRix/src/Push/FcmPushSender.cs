/*
 * Sends Firebase Cloud Messaging multicast pushes and reports which device tokens Firebase
 * rejected as dead, so the caller can deactivate them. The FirebaseApp and its failure flag are
 * static, so every instance shares one app, built from the settings of whichever instance
 * initializes it first. If initialization fails once, every later send returns an empty list
 * without retrying. Sends never throw: errors are logged and an empty list is returned.
 */
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EvvoRix.Push;

/// <summary>
/// Firebase Cloud Messaging sender built on the Firebase Admin SDK.
///
/// The FirebaseApp is initialized lazily on first SendAsync/EnsureInitialized, not in this
/// class's constructor, so a missing or broken push configuration can never fail
/// construction. Thread-safe via lock, since callers may send concurrently.
/// </summary>
public class FcmPushSender : IPushSender
{
    private static readonly object InitLock = new();
    private static FirebaseApp? _app;
    /// <summary>
    /// Once set, this stays true for the life of the process, since nothing here resets it, so a
    /// bad credential disables push until restart.
    /// </summary>
    private static bool _initFailed;

    private readonly PushNotificationSettings _settings;
    private readonly ILogger<FcmPushSender> _logger;

    public FcmPushSender(IOptions<PushNotificationSettings> settings, ILogger<FcmPushSender> logger)
    {
        _settings = settings.Value;
        _logger = logger;
    }

    /// <summary>
    /// Forces the FirebaseApp to initialize now rather than on the first SendAsync.
    /// </summary>
    public void EnsureInitialized() => GetOrCreateApp();

    public async Task<IReadOnlyList<string>> SendAsync(IReadOnlyCollection<string> tokens, string type, IReadOnlyDictionary<string, string> data, CancellationToken cancellationToken = default)
    {
        // Returning before GetOrCreateApp means an empty batch never triggers Firebase
        // initialization.
        if (tokens.Count == 0)
        {
            return [];
        }

        var app = GetOrCreateApp();
        // A null app means initialization failed; nothing is sent and no tokens are reported dead.
        if (app == null)
        {
            return [];
        }

        // The copy keeps the caller's dictionary unchanged, and the indexer overwrites any "type"
        // key already in data, e.g. data {"type":"x","id":"5"} with type "chat" sends type=chat,
        // id=5.
        var payload = new Dictionary<string, string>(data) { ["type"] = type };

        // Materialized once so index i here lines up with Responses[i], which Firebase returns in
        // the same order as Tokens.
        var tokenList = tokens.ToList();
        var (title, body) = PushNotificationText.For(type, data);

        var message = new MulticastMessage
        {
            Tokens = tokenList,
            Data = payload,
            // APNs payload with an alert banner carrying real text, content-available,
            // mutable-content so an app-side Notification Service Extension can rewrite it,
            // and a default sound.
            Apns = new ApnsConfig
            {
                Aps = new Aps
                {
                    Alert = new ApsAlert { Title = title, Body = body },
                    ContentAvailable = true,
                    MutableContent = true,
                    Sound = "default"
                }
            }
        };

        try
        {
            var response = await FirebaseMessaging.GetMessaging(app).SendEachForMulticastAsync(message, cancellationToken);
            var deadTokens = new List<string>();
            var otherFailures = new List<string>();
            for (var i = 0; i < response.Responses.Count; i++)
            {
                var result = response.Responses[i];
                if (result.IsSuccess)
                {
                    continue;
                }

                var errorCode = result.Exception?.MessagingErrorCode;
                // Only these two codes mark a token dead; any other failure leaves the token
                // active and is only logged.
                if (errorCode is MessagingErrorCode.Unregistered or MessagingErrorCode.InvalidArgument)
                {
                    deadTokens.Add(tokenList[i]);
                }
                else
                {
                    // Falls back from the Firebase error code to the exception type name, then to
                    // "Unknown" when neither exists.
                    otherFailures.Add(errorCode?.ToString() ?? result.Exception?.GetType().Name ?? "Unknown");
                }
            }

            _logger.LogInformation(
                "FcmPushSender.SendAsync: type {Type} to {TokenCount} token(s) - {SuccessCount} succeeded, {FailedCount} dead (deactivating), {OtherFailedCount} failed for other reasons{OtherErrorCodes}.",
                type, tokenList.Count, response.SuccessCount, deadTokens.Count, otherFailures.Count,
                otherFailures.Count > 0 ? " [" + string.Join(", ", otherFailures.Distinct()) + "]" : string.Empty);

            // Only dead tokens are returned, so an empty list does not mean every send succeeded.
            return deadTokens;
        }
        catch (Exception ex)
        {
            // This also catches cancellation, so a cancelled send is logged as an error and
            // reports no dead tokens.
            _logger.LogError(ex, "FcmPushSender.SendAsync threw sending to {TokenCount} tokens, type {Type}", tokens.Count, type);
            return [];
        }
    }

    private FirebaseApp? GetOrCreateApp()
    {
        // Unlocked fast path; the same checks repeat inside the lock so two threads racing here
        // create the app only once.
        if (_app != null)
        {
            return _app;
        }

        if (_initFailed)
        {
            return null;
        }

        lock (InitLock)
        {
            if (_app != null)
            {
                return _app;
            }

            if (_initFailed)
            {
                return null;
            }

            try
            {
                if (string.IsNullOrWhiteSpace(_settings.CredentialsBase64))
                {
                    throw new InvalidOperationException("PushNotificationSettings:CredentialsBase64 is not set.");
                }

                byte[] decoded;
                try
                {
                    // Trimming drops surrounding whitespace or newlines that often come with
                    // values pasted into configuration.
                    decoded = Convert.FromBase64String(_settings.CredentialsBase64.Trim());
                }
                catch (FormatException ex)
                {
                    throw new InvalidOperationException("PushNotificationSettings:CredentialsBase64 is not valid base64.", ex);
                }

                using var credentialStream = new MemoryStream(decoded);
                var credential = GoogleCredential.FromStream(credentialStream);
                _app = FirebaseApp.Create(new AppOptions { Credential = credential, ProjectId = _settings.ProjectId });

                _logger.LogInformation("FcmPushSender initialized FirebaseApp successfully - project {ProjectId}.", _settings.ProjectId);
                return _app;
            }
            catch (Exception ex)
            {
                // Any failure here, whether a missing value, bad base64, unreadable credential
                // JSON or FirebaseApp.Create throwing, latches the flag.
                _initFailed = true;
                _logger.LogError(ex, "FcmPushSender couldn't initialize FirebaseApp - push notifications are disabled until PushNotificationSettings:CredentialsBase64 is configured correctly.");
                return null;
            }
        }
    }
}
