/*
 * Runs the main borderless window and ties the backend's lifetime to it. On load, StartAsync
 * starts the host process, binds one shell view model to the app grid and title bar, and starts
 * the shell. It then launches the decorative WebView2 panel and update checks. Any startup failure
 * swaps in a status panel whose Retry reruns the same sequence. Closing cancels the shared token
 * source before disposing the host. The remaining handlers drive the custom chrome: minimize,
 * maximize, close, corner rounding and the maximized margin.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using ZenbeZo.Desktop.Infrastructure;
using ZenbeZo.Desktop.ViewModels;

namespace ZenbeZo.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// The backend process, disposed when the window closes or just before an update restart.
    /// </summary>
    readonly HostProcess _host = new();
    /// <summary>
    /// Cancelled on Closed, so a startup still awaiting the host ends in
    /// OperationCanceledException, which StartAsync ignores.
    /// </summary>
    readonly CancellationTokenSource _closing = new();
    /// <summary>
    /// Built on the first successful host start and reused on later retries, so a retry rebinds the
    /// same view model.
    /// </summary>
    ShellViewModel? _shell;
    /// <summary>
    /// Keeps the WebView2 setup to one run even though StartAsync can run several times.
    /// </summary>
    bool _artStarted;

    public MainWindow()
    {
        InitializeComponent();
        ThemeService.Apply(DesktopSettings.Current.Theme, this);

        // Round the borderless window the way the shell does: Windows 11 DWM
        // rounding, and near-square on Windows 10 where that attribute is ignored.
        SourceInitialized += (_, _) => RoundCorners();
        StateChanged += (_, _) => OnStateChanged();
        Loaded += async (_, _) => await StartAsync();
        // Cancel comes first so pending startup awaits stop before the host is torn down.
        Closed += (_, _) => { _closing.Cancel(); _host.Dispose(); };
    }

    /// <summary>
    /// The task is discarded because StartAsync catches every exception itself and shows it in the
    /// status panel.
    /// </summary>
    void OnRetry(object sender, RoutedEventArgs e) => _ = StartAsync();

    /// <summary>
    /// Static, so the BecameReady handler is added once per process however many times StartUpdates
    /// runs.
    /// </summary>
    static bool _updatesWired;

    /// <summary>
    /// Called after each successful start. The restart hook is reassigned every time so it targets
    /// this window's host.
    /// </summary>
    void StartUpdates()
    {
        // Tearing the backend down must happen before the new version starts replacing files.
        UpdateService.BeforeRestart = () => _host.Dispose();

        if (!_updatesWired)
        {
            _updatesWired = true;
            UpdateService.Current.BecameReady += version =>
                NotificationCenter.Instance.Info(
                    $"Version {version} is ready. Open App settings and choose Restart to update, when it suits you.");
        }

        UpdateService.StartBackgroundChecks();
    }

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);

    /// <summary>
    /// Both catches leave the window square where dwmapi or the function is absent. The returned
    /// HRESULT is ignored, so a refused attribute also fails quietly.
    /// </summary>
    void RoundCorners()
    {
        try
        {
            // The handle exists here because this runs from SourceInitialized.
            var handle = new WindowInteropHelper(this).Handle;
            int preference = 2; // DWMWCP_ROUND
            DwmSetWindowAttribute(handle, 33, ref preference, sizeof(int));
        }
        catch (DllNotFoundException) { }
        catch (EntryPointNotFoundException) { }
    }

    void OnMinimize(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

    void OnMaximize(object sender, RoutedEventArgs e)
        => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    void OnClose(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// The borderless window renders its edge outside the work area when maximized,
    /// so the chrome must compensate with a margin and flip the maximize glyph.
    /// </summary>
    void OnStateChanged()
    {
        var maximized = WindowState == WindowState.Maximized;
        var resize = SystemParameters.WindowResizeBorderThickness;
        var frame = SystemParameters.WindowNonClientFrameThickness;

        // Example: with a resize border of 4 and a frame of 8 on each side, every side gets 4 + 8
        // - 1 = 11 units of margin. Restoring the window sets the margin back to zero.
        Root.Margin = maximized
            ? new Thickness(frame.Left + resize.Left - 1, frame.Left + resize.Top - 1,
                            frame.Right + resize.Right - 1, frame.Bottom + resize.Bottom - 1)
            : new Thickness(0);

        // The automation name and tooltip change with the glyph so screen readers and hover text
        // name the current action.
        MaximizeButton.Content = maximized ? "\uE923" : "\uE922";
        AutomationProperties.SetName(MaximizeButton, maximized ? "Restore" : "Maximize");
        MaximizeButton.ToolTip = maximized ? "Restore" : "Maximize";
    }

    /// <summary>
    /// Resets the status panel to its busy state first, because this runs on first load and on
    /// every retry.
    /// </summary>
    async Task StartAsync()
    {
        RetryButton.Visibility = Visibility.Collapsed;
        Progress.Visibility = Visibility.Visible;
        StatusText.Text = "Starting...";
        try
        {
            await _host.StartAsync(_closing.Token);
            _shell ??= new ShellViewModel(new LiteApi("http://127.0.0.1:5187"));
            AppGrid.DataContext = _shell;
            TitleBar.DataContext = _shell;
            StatusPanel.Visibility = Visibility.Collapsed;
            AppGrid.Visibility = Visibility.Visible;

            // The grid is already shown, so a failure here hides it again and shows the error
            // instead.
            await _shell.StartAsync();
            // Not awaited; StartArtAsync swallows its own errors, so the panel can never fail
            // startup.
            _ = StartArtAsync();
            StartUpdates();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            AppGrid.Visibility = Visibility.Collapsed;
            StatusPanel.Visibility = Visibility.Visible;
            Progress.Visibility = Visibility.Collapsed;
            RetryButton.Visibility = Visibility.Visible;
            StatusText.Text = ex.Message;
        }
    }

    /// <summary>
    /// The hello-access panel is authored SVG in a WebView2. Its own data
    /// lives in a separate folder; no navigation, new windows, or devtools.
    /// </summary>
    async Task StartArtAsync()
    {
        // The flag is set before the first await, so a second call during setup returns at once.
        if (_artStarted) return;
        _artStarted = true;
        try
        {
            // Puts the WebView2 profile under the user's local app data rather than beside the
            // executable.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ZenbeZo", "WebView2");
            var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(userDataFolder: folder);
            await Art.EnsureCoreWebView2Async(environment);

            var core = Art.CoreWebView2;
            core.Settings.AreDefaultContextMenusEnabled = false;
            core.Settings.AreDevToolsEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            core.Settings.IsZoomControlEnabled = false;
            core.NewWindowRequested += (_, args) => args.Handled = true;
            core.NavigationStarting += (_, args) =>
            {
                // Cancels any navigation whose URI is neither a data: URI nor about:blank.
                if (!args.Uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase)
                    && args.Uri is not "about:blank")
                    args.Cancel = true;
            };
            // Maps the virtual host name to the app's Assets folder. This is how the img src below
            // resolves to a local SVG file.
            core.SetVirtualHostNameToFolderMapping("renvovex.app",
                System.IO.Path.Combine(AppContext.BaseDirectory, "Assets"),
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            // The three-argument FromArgb takes red, green and blue, giving the same color as the
            // page body. Control and page therefore match around the contained image.
            Art.DefaultBackgroundColor = System.Drawing.Color.FromArgb(255, 0xF4, 0xEA);
            // object-fit:contain keeps the SVG's aspect ratio while filling the viewport.
            Art.NavigateToString("<!doctype html><html><body style=\"margin:0;background:#fff4ea;overflow:hidden\">" +
                "<img src=\"https://renvovex.app/hello_access.svg\" alt=\"\" style=\"width:100vw;height:100vh;object-fit:contain\"></body></html>");
        }
        catch (Exception)
        {
            // No WebView2 runtime or a busy profile: leave the decorative
            // surface empty instead of failing the shell.
        }
    }
}
