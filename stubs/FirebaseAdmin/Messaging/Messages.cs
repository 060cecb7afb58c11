// Stand-in for the Firebase Admin SDK: the multicast message and its APNs options.
namespace FirebaseAdmin.Messaging;

public sealed class MulticastMessage
{
    public IReadOnlyList<string>? Tokens { get; set; }
    public IReadOnlyDictionary<string, string>? Data { get; set; }
    public ApnsConfig? Apns { get; set; }
}

public sealed class ApnsConfig
{
    public Aps? Aps { get; set; }
}

public sealed class Aps
{
    public ApsAlert? Alert { get; set; }
    public bool ContentAvailable { get; set; }
    public bool MutableContent { get; set; }
    public string? Sound { get; set; }
}

public sealed class ApsAlert
{
    public string? Title { get; set; }
    public string? Body { get; set; }
}
