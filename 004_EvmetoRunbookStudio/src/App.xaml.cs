/*
 * Starts the WPF application as a single instance and keeps a few app-wide helpers. On startup a
 * guard checks for a running instance. A later launch passes its arguments to the first instance
 * and shuts down. The first instance listens for activation requests and hooks assembly resolution
 * so the formatters assembly loads from the base directory into its own load context. It then sets
 * the working directory, bootstraps and switches to explicit shutdown. Disposables gathered in
 * `_cleanup` are released on exit, and static members keep the product version and a bounded list
 * of recent colors.
 */
using System.Diagnostics;
using System.IO;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.Loader;

using DynamicData;

using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Properties;

using Microsoft.Win32;

using Application = System.Windows.Application;

namespace Evmeto.RunbookStudio;

public partial class App : Application
{
    /// <summary>
    /// Holds the first instance's guard and bootstrapper so that `OnExit` disposes them together.
    /// </summary>
    private readonly CompositeDisposable _cleanup = [];

    private AppBootstrapper? _bootstrapper;

    private SingleInstanceGuard? _singleInstanceGuard;

    private const int MaxRecentColors = 10;

    /// <summary>
    /// Lazy, so the executable's version info is read at most once, on the first access to
    /// `ProductVersion`.
    /// </summary>
    private static readonly Lazy<string?> _productVersion = new(GetProductVersion);

    /// <summary>
    /// Kept in insertion order, oldest first, so index 0 is always the entry to evict.
    /// </summary>
    private static readonly SourceList<System.Windows.Media.Color> _recentColors = new();

    /// <summary>
    /// A non-collectible context, so an assembly loaded into it stays for the life of the process,
    /// apart from the default context.
    /// </summary>
    private static readonly AssemblyLoadContext FormattersOverrideAlc = new("FormattersOverride", isCollectible: false);

    public App()
    {
        // The upgrade runs only while the flag is set. `Upgrade` carries over the previous
        // version's user settings, then the cleared flag is saved so later launches skip this.
        if (!Settings.Default.UpgradeRequired)
        {
            return;
        }

        Settings.Default.Upgrade();
        Settings.Default.UpgradeRequired = false;
        Settings.Default.Save();
    }

    public static string? ProductVersion => _productVersion.Value;

    public static void AddRecentColor(System.Windows.Media.Color color)
    {
        // A duplicate is ignored, so an already listed color keeps its old position instead of
        // moving to the end.
        if (_recentColors.Items.Contains(color))
        {
            return;
        }

        _recentColors.Add(color);

        // Example: with 10 colors stored, adding an 11th makes Count 11, which exceeds 10, so the
        // oldest is removed and 10 remain.
        if (MaxRecentColors < _recentColors.Count)
        {
            _recentColors.RemoveAt(index: 0);
        }
    }

    /// <summary>
    /// Known NullReferenceExceptions are swallowed silently and type-load failures get their own
    /// dialog. Any other exception is shown with its message, source and inner message, then marked
    /// handled so the application keeps running.
    /// </summary>
    public void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // ignore this error
        // System.NullReferenceException: Object reference not set to an instance of an object.
        //    at System.Windows.DragDrop.TryStopAutoScroll(TargetInfo targetInfo)
        //    at System.Windows.DragDrop.InitializeUIElement(UIElement e)
        if (IsWeirdDragAndDropError(e.Exception)
            || IsWeirdSyntaxEditorError(e.Exception)
            || HandleReflectionTypeLoadError(e.Exception))
        {
            e.Handled = true;
            return;
        }

        // Process unhandled exception
        var message = new System.Text.StringBuilder(e.Exception.Message).AppendLine();

        message.AppendLine().Append("Source: ").AppendLine(e.Exception.Source);

        // Inner exception of the exception
        if (e.Exception.InnerException != null)
        {
            message.AppendLine().Append("Inner Exception: ").AppendLine(e.Exception.InnerException.Message);
        }

        System.Windows.MessageBox.Show(message.ToString(), "Error");

        // Prevent default unhandled exception processing
        e.Handled = true;
    }

    /// <summary>
    /// Callers get a read-only view that reflects later additions and evictions.
    /// </summary>
    public static IObservableList<System.Windows.Media.Color> RecentColors()
    {
        return _recentColors.AsObservableList();
    }

    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        // Disposes the guard and bootstrapper, if this instance got that far, before the base exit
        // runs.
        _cleanup.Dispose();

        base.OnExit(e);
    }

    private string GetWorkingDir()
    {
        // A missing or non-string registry value yields null, which falls through to the
        // executable's directory.
        var defaultInstallDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Evmeto\Runbook Studio", "InstallPath", null) as string;

        if (defaultInstallDir is not null && Directory.Exists(defaultInstallDir))
        {
            return Path.Combine(defaultInstallDir, "Bin");
        }

        return AppContext.BaseDirectory; //.exe directory
    }

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        // The guard is checked before any other setup so that a second launch exits without
        // bootstrapping.
        _singleInstanceGuard = new SingleInstanceGuard();

        if (!_singleInstanceGuard.IsFirstInstance)
        {
            // This guard was never added to `_cleanup`, so it is disposed here before shutting
            // down.
            _singleInstanceGuard.SignalRunningInstance(e.Args);
            _singleInstanceGuard.Dispose();
            Shutdown();
            return;
        }

        _cleanup.Add(_singleInstanceGuard);
        _singleInstanceGuard.ListenForActivationRequests(OnActivationRequested);

        // Registered before bootstrapping so that assembly loads during startup can reach the
        // handler.
        AssemblyLoadContext.Default.Resolving += Default_Resolving;

        Directory.SetCurrentDirectory(GetWorkingDir());

        // this allows Runbook Studio to load V5 connection files while references to DLLs
        // using BinaryFormatters still reference the System assembly
        // this is required to support customer Shared Connection files with Encrypted Tokens
        AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);

        _bootstrapper = new AppBootstrapper(this);
        _cleanup.Add(_bootstrapper);

        // The shutdown mode changes only after this returns; from then on the process ends only on
        // an explicit `Shutdown` call.
        _bootstrapper.Bootstrap(e.Args);

        // now that we are initialized, switch to OnExplicitShutdown
        ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
    }

    private void ActivateMainWindow()
    {
        var window = MainWindow;
        if (window is null)
        {
            return;
        }

        if (window.WindowState is System.Windows.WindowState.Minimized)
        {
            window.WindowState = System.Windows.WindowState.Normal;
        }

        window.Activate();
        // Setting `Topmost` and clearing it brings the window to the front without leaving it
        // always on top.
        window.Topmost = true;
        window.Topmost = false;
        window.Focus();
    }

    private void OnActivationRequested(string[] args)
    {
        // Queued on the UI dispatcher because it touches `MainWindow`. Only the first argument is
        // used as a document path, and an empty array gives null, so nothing opens.
        _ = Dispatcher.BeginInvoke(new Action(() =>
        {
            ActivateMainWindow();

            var firstArg = args.FirstOrDefault();
            if (!string.IsNullOrEmpty(firstArg))
            {
                _bootstrapper?.OpenDocumentWhenReady(firstArg);
            }
        }));
    }

    private Assembly? Default_Resolving(AssemblyLoadContext context, AssemblyName assemblyName)
    {
        // Only the formatters assembly is redirected; returning null leaves every other failed
        // lookup unresolved.
        if (!("System.Runtime.Serialization.Formatters".Equals(assemblyName.Name, StringComparison.Ordinal)))
        {
            return null;
        }

        var assemblyFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Runtime.Serialization.Formatters.dll");

        return FormattersOverrideAlc.LoadFromAssemblyPath(assemblyFilename);
    }

    private static string? GetProductVersion()
    {
        var runbookStudioPath = Assembly.GetExecutingAssembly().Location;

        // Falls back to "Unknown" when the executable's version info carries no product version.
        return FileVersionInfo.GetVersionInfo(runbookStudioPath).ProductVersion ?? "Unknown";
    }

    /// <summary>
    /// Returns true only for a ReflectionTypeLoadException, after one dialog listing each non-null
    /// loader message. A file-not-found entry also gets its fusion log when that log is non-empty.
    /// </summary>
    private static bool HandleReflectionTypeLoadError(Exception ex)
    {
        if (ex is not ReflectionTypeLoadException reflectionTypeLoadException)
        {
            return false;
        }

        var sb = new System.Text.StringBuilder();

        foreach (var loadException in reflectionTypeLoadException.LoaderExceptions)
        {
            if (loadException is null)
            {
                continue;
            }

            sb.AppendLine(loadException.Message);

            if (loadException is FileNotFoundException fileNotFoundException
                && !string.IsNullOrEmpty(fileNotFoundException.FusionLog))
            {
                sb.AppendLine("Fusion Log:");
                sb.AppendLine(fileNotFoundException.FusionLog);
                sb.AppendLine();
            }
        }

        System.Windows.MessageBox.Show(sb.ToString(), "Error");

        return true;
    }

    private static bool IsWeirdDragAndDropError(Exception e)
    {
        // Matches any NullReferenceException whose source is PresentationFramework, not only the
        // drag-and-drop one.
        return e is NullReferenceException
            && "PresentationFramework".Equals(e.Source, StringComparison.Ordinal);
    }

    private static bool IsWeirdSyntaxEditorError(Exception e)
    {
        // Matched only by exception type and the exact source assembly name.
        return e is NullReferenceException
            && "InfragisticsWPF4.Controls.Editors.XamSyntaxEditor".Equals(e.Source,  StringComparison.Ordinal);
        // Object reference not set to an instance of an object.
        //   at InfragisticsWPF4.Controls.Editors.XamSyntaxEditor.get_SelectionStart()
        //   at InfragisticsWPF4.Controls.Editors.XamSyntaxEditor.ReplaceSelectedText(String newText)
        //   at InfragisticsWPF4.Controls.Editors.XamSyntaxEditor.set_Text(String value)
        //   at InfragisticsWPF4.Controls.Editors.XamSyntaxEditor.OnButtonMouseDown(Object sender, RoutedEventArgs e)
    }
}
