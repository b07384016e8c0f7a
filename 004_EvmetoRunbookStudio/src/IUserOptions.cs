namespace Evmeto.RunbookStudio;

/// <summary>
/// Strongly-typed abstraction of all user options, combining the Azure, database, runbook
/// and team settings with the shell's layout and theme options.
/// </summary>
public interface IUserOptions : IAzureUserOptions, IDatabaseUserOptions, IRunbookUserOptions, ITeamSettings
{
    /// <summary>
    /// Gets or sets the user's active theme.
    /// </summary>
    string ActiveTheme { get; set; }

    /// <summary>
    /// Gets or sets the width of the properties panel.
    /// </summary>
    double PropertiesPanelWidth { get; set; }

    /// <summary>
    /// Gets or sets the width of the resources panel.
    /// </summary>
    double ResourcesPanelWidth { get; set; }

    /// <summary>
    /// Gets or sets the placement of the shell window.
    /// </summary>
    string ShellPlacement { get; set; }

    /// <summary>
    /// Gets or sets the placement of the test runner window.
    /// </summary>
    string TestRunnerPlacement { get; set; }

    /// <summary>
    /// Persists the current options.
    /// </summary>
    void Save();
}
