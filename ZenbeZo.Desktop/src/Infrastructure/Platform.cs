namespace ZenbeZo.Desktop.Infrastructure;

/// <summary>The desktop services the application uses; a real launch keeps <see cref="WpfPlatform"/>.</summary>
public static class Platform
{
    public static IPlatformServices Current { get; set; } = new WpfPlatform();
}
