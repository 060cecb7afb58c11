namespace ZenbeZo.Desktop;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack hooks process startup: it handles install, update, and uninstall
        // events for its own version and exits before any UI spins up.
        Velopack.VelopackApp.Build().Run();

        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
