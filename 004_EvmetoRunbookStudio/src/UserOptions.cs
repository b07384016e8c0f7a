/*
 * Holds the user's options as one reactive object backed by the application Settings store. The
 * constructor first copies the stored values into the properties. It then saves once property
 * changes have paused for 250 ms, so a burst of edits ends in a single write. Save copies each
 * property back into Settings.Default and persists it. Values with private setters, such as the
 * application ID, redirect URI, authority, management URI and database path, are set only while
 * loading.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Properties;
using ReactiveUI;

namespace Evmeto.RunbookStudio
{
    public sealed class UserOptions : ReactiveObject, IUserOptions, IAzureUserOptions, IDatabaseUserOptions, IRunbookUserOptions, ITeamSettings
    {
        /// <summary>
        /// Gate for Synchronize, so Save calls coming from the throttled change stream run one at a
        /// time.
        /// </summary>
        private readonly object _lock = new object();
        private string _activeTenant;
        /// <summary>
        /// Starting value only; LoadDefaultSettings replaces it with the stored theme during
        /// construction.
        /// </summary>
        private string _activeTheme = "Light";
        private TimeSpan _azureRefreshInterval;
        private string _activeAutomationAccount;
        private double _propertiesPanelWidth;
        private double _resourcePanelWidth;
        private string _shellPlacement;
        private string _testRunnerPlacement;
        private string _activeTeamProfile;
        private string _activeTeamRepository;

        public int MaxDatabaseObjectTypes { get; } = 100;

        /// <summary>
        /// 1000 * 1024 * 1024 = 1,048,576,000 bytes; the product fits in int arithmetic before it
        /// is widened to long.
        /// </summary>
        public long MaxDatabaseSizeInBytes { get; } = 1000 * 1024 * 1024;

        public UserOptions()
        {
            // Runs before the Changed subscription below exists, so the property changes it raises
            // while loading do not schedule a save.
            LoadDefaultSettings();

            // Save changes after 250ms quiet period
            this.Changed
                .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
                .Synchronize(_lock)
                .Subscribe(_ => Save());
        }

        /// <summary>
        ///     Active Automation Account. If null, use the default
        /// </summary>
        public string ActiveAutomationAccount
        {
            get => _activeAutomationAccount;
            set => this.RaiseAndSetIfChanged(ref _activeAutomationAccount, value);
        }

        public string ActiveDirectoryAuthority { get; private set; } = string.Empty;

        public Uri AutomationManagementUri { get; private set; }

        /// <summary>
        ///     Active Theme
        /// </summary>
        public string ActiveTheme
        {
            get => _activeTheme;
            set => this.RaiseAndSetIfChanged(ref _activeTheme, value);
        }

        /// <summary>
        ///     Active Tenant. If null, use the default
        /// </summary>
        public string ActiveTenant
        {
            get => _activeTenant;
            set => this.RaiseAndSetIfChanged(ref _activeTenant, value);
        }

        /// <summary>
        ///     Active team profile name
        /// </summary>
        public string ActiveTeamProfile
        {
            get => _activeTeamProfile;
            set => this.RaiseAndSetIfChanged(ref _activeTeamProfile, value);
        }

        /// <summary>
        ///     Active team repository
        /// </summary>
        public string ActiveTeamRepository
        {
            get => _activeTeamRepository;
            set => this.RaiseAndSetIfChanged(ref _activeTeamRepository, value);
        }

        public Guid DefaultApplicationId { get; private set; }

        /// <summary>
        /// Replaced during loading by the parsed setting, which is null when the stored text is not
        /// an absolute URI, so this value does not survive construction.
        /// </summary>
        public Uri DefaultRedirectUri { get; private set; } = new Uri("https://login.microsoftonline.com/common/oauth2/nativeclient");

        public string DatabasePath { get; private set; } = string.Empty;

        /// <summary>
        ///     Refresh interval for Azure resources
        /// </summary>
        public TimeSpan AzureRefreshInterval
        {
            get => _azureRefreshInterval;
            set => this.RaiseAndSetIfChanged(ref _azureRefreshInterval, value);
        }

        public double PropertiesPanelWidth
        {
            get => _propertiesPanelWidth;
            set => this.RaiseAndSetIfChanged(ref _propertiesPanelWidth, value);
        }

        public double ResourcesPanelWidth
        {
            get => _resourcePanelWidth;
            set => this.RaiseAndSetIfChanged(ref _resourcePanelWidth, value);
        }

        public string ShellPlacement
        {
            get
            {
                return _shellPlacement;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _shellPlacement, value);
            }
        }

        public string TestRunnerPlacement
        {
            get => _testRunnerPlacement;
            set => this.RaiseAndSetIfChanged(ref _testRunnerPlacement, value);
        }

        /// <summary>
        /// Plain auto-properties with no change notification, so setting this colour or the one
        /// below does not trigger the throttled save; they are written only when some other change
        /// causes a Save.
        /// </summary>
        public string ActivityStrokeColor { get; set; } = "#FF0070C0";

        public string LinkStrokeColor { get; set; } = "#FF0070C0";

        public void Save()
        {
            // User settings
            Settings.Default.ActiveAutomationAccount = ActiveAutomationAccount;
            // Stored as whole seconds; the cast drops any fraction, so 90.7 seconds is saved as
            // 90.
            Settings.Default.AzureRefreshInterval = (int)AzureRefreshInterval.TotalSeconds;
            Settings.Default.ActiveTenant = ActiveTenant;
            Settings.Default.Theme = ActiveTheme;
            Settings.Default.ActivityStrokeColor = ActivityStrokeColor;
            Settings.Default.LinkStrokeColor = LinkStrokeColor;
            Settings.Default.PropertiesPanelWidth = PropertiesPanelWidth;
            Settings.Default.ResourcesPanelWidth = ResourcesPanelWidth;
            Settings.Default.ShellPlacement = ShellPlacement;
            Settings.Default.TestRunnerPlacement = TestRunnerPlacement;
            // DatabasePath was expanded when loaded, so environment-variable references in the
            // stored path are written back in expanded form.
            Settings.Default.DatabasePath = DatabasePath;
            Settings.Default.ActiveTeamProfile = ActiveTeamProfile;
            Settings.Default.ActiveTeamRepository = ActiveTeamRepository;

            // Writes the assigned values to the settings store; the assignments above only change
            // the in-memory Settings.Default.
            Settings.Default.Save();
        }

        private void LoadDefaultSettings()
        {
            // Active automation account setting defaults
            ActiveAutomationAccount = Settings.Default.ActiveAutomationAccount;
            ActiveTenant = Settings.Default.ActiveTenant;
            AzureRefreshInterval = TimeSpan.FromSeconds(Settings.Default.AzureRefreshInterval);

            // Application ID setting defaults
            DefaultApplicationId = ParseGuid(Settings.Default.DefaultApplicationId) ?? Guid.NewGuid();
            // ParseUri returns null for text that is not an absolute URI, so DefaultRedirectUri
            // and AutomationManagementUri can end up null.
            DefaultRedirectUri = ParseUri(Settings.Default.DefaultRedirectUri);
            ActiveDirectoryAuthority = Settings.Default.AADAuthority;

            // Azure endpoints setting defaults
            AutomationManagementUri = ParseUri(Settings.Default.AutomationManagementUri);

            // Theme setting defaults
            ActiveTheme = Settings.Default.Theme;
            ActivityStrokeColor = Settings.Default.ActivityStrokeColor;
            LinkStrokeColor = Settings.Default.LinkStrokeColor;

            PropertiesPanelWidth = Settings.Default.PropertiesPanelWidth;
            ResourcesPanelWidth = Settings.Default.ResourcesPanelWidth;

            ShellPlacement = Settings.Default.ShellPlacement;
            TestRunnerPlacement = Settings.Default.TestRunnerPlacement;

            // A null setting is treated as empty, and %NAME% references in the path are replaced
            // with values from the environment.
            DatabasePath = Environment.ExpandEnvironmentVariables(Settings.Default.DatabasePath ?? string.Empty);

            ActiveTeamProfile = Settings.Default.ActiveTeamProfile;
            ActiveTeamRepository = Settings.Default.ActiveTeamRepository;
        }

        private static Guid? ParseGuid(string value)
        {
            // Yields null rather than Guid.Empty on null or malformed input, letting the caller's
            // ?? choose the fallback.
            return Guid.TryParse(value, out var result) ? result : default(Guid?);
        }

        private static Uri ParseUri(string value)
        {
            // Only absolute URIs are accepted; relative or malformed text, or null, gives null.
            return Uri.TryCreate(value, UriKind.Absolute, out var result) ? result : null;
        }
    }
}
