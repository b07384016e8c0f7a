/*
 * Saves changed options through the options dialog, then reloads the settings from user.config and
 * reads them back as at a new start. The file must land under the temporary profile that
 * TempUserProfile sets up.
 */
using System.Configuration;
using System.IO;
using System.Windows.Media;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Splat;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Options;

public class UserOptionsTests
{
    [Fact]
    public void OptionsDialog_SavesTheOptions_AndTheNextStartReadsThemBack()
    {
        var options = new UserOptions();
        var dialog = new UserOptionsViewModel(options, new MessageService(Locator.Current));
        var azure = dialog.OptionViewModels.OfType<AzureOptionsViewModel>().Single();
        var appearance = dialog.OptionViewModels.OfType<AppearanceOptionsViewModel>().Single();

        // 90.7 comes back as 90 seconds, so the fraction is dropped rather than rounded to 91.
        azure.RefreshInterval = 90.7;
        appearance.Theme = "Dark";
        // Red is stored as the ARGB hex string "#FFFF0000".
        appearance.LinkStrokeColor = Colors.Red;
        // Execute returns an observable, and the save runs only once it is subscribed.
        dialog.Save.Execute().Subscribe();

        var userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
        Assert.StartsWith(Path.GetTempPath(), userConfig);
        Assert.True(File.Exists(userConfig));

        // Without the reload, the new UserOptions would read the values still held in memory and
        // never touch the file.
        ReloadSettingsFromUserConfig();
        var next = new UserOptions();

        // The interval is kept in whole seconds.
        Assert.Equal(TimeSpan.FromSeconds(90), next.AzureRefreshInterval);
        Assert.Equal("Dark", next.ActiveTheme);
        Assert.Equal("#FFFF0000", next.LinkStrokeColor);
    }

    /// <summary>
    /// Drops the settings held in memory, so that they are read from user.config as at a new start.
    /// </summary>
    private static void ReloadSettingsFromUserConfig()
    {
        // The settings type is found by name through reflection. Default is static, hence the null
        // target.
        var settings = typeof(UserOptions).Assembly.GetType("Evmeto.RunbookStudio.Properties.Settings")!;
        ((ApplicationSettingsBase)settings.GetProperty("Default")!.GetValue(null)!).Reload();
    }
}
