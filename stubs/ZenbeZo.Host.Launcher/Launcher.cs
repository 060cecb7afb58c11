// Runs ZenbeZo.Host on Linux (see LiteHostFactory.cs) on the address the host's settings name,
// 127.0.0.1:5187 unless Lite:Url says otherwise, until Ctrl+C. Not top-level statements: those
// would make a second Program class beside the host's.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ZenbeZo.Host.Launcher;

public static class Launcher
{
    public static void Main()
    {
        using var host = new LiteHostFactory();
        host.UseKestrel();
        host.StartServer();
        host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.WaitHandle.WaitOne();
    }
}
