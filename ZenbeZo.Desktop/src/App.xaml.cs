using System.Windows;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop;

/// <summary>The application: it opens the main window; App.xaml holds the shared views.</summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        HorizontalWheel.InstallForAllWindows();
        new MainWindow().Show();
    }
}
