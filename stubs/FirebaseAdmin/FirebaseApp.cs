// Stand-in for the Firebase Admin SDK: the app object that holds the credential and project.
using Google.Apis.Auth.OAuth2;

namespace FirebaseAdmin;

public sealed class AppOptions
{
    public GoogleCredential? Credential { get; set; }
    public string? ProjectId { get; set; }
}

public sealed class FirebaseApp
{
    private FirebaseApp()
    {
    }

    /// <summary>Creates an app; a credential is required.</summary>
    public static FirebaseApp Create(AppOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (options.Credential is null)
        {
            throw new ArgumentException("AppOptions.Credential is required.", nameof(options));
        }

        return new FirebaseApp();
    }
}
