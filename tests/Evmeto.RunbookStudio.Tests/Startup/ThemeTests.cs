using System.Collections;
using System.Configuration;
using System.Reflection;
using System.Resources;
using Evmeto.RunbookStudio.Resources;
using Infragistics.Themes;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Startup;

public class ThemeTests
{
    /// <summary>
    /// App.xaml merges the theme before anything else starts: the URI CurrentThemeResourceDictionary
    /// builds for either setting must name a page built into the program, as WPF looks it up
    /// (the lower-cased path after "component/", compiled to .baml).
    /// </summary>
    [Theory]
    [InlineData("Dark")]
    [InlineData("Light")]
    public void ThemeOfTheSetting_IsBuiltWhereTheStartLooksForIt(string theme)
    {
        var program = typeof(CurrentThemeResourceDictionary).Assembly;
        var settings = (ApplicationSettingsBase)program.GetType("Evmeto.RunbookStudio.Properties.Settings")!.GetProperty("Default")!.GetValue(null)!;
        settings["Theme"] = theme;
        var path = (string)typeof(CurrentThemeResourceDictionary).GetMethod("ResolveThemePath", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;

        var uri = ThemeBase.BuildLocationString(program.FullName!, path);

        var part = uri.Split(";component/")[1].ToLowerInvariant().Replace(".xaml", ".baml");
        using var resources = new ResourceReader(program.GetManifestResourceStream("Evmeto.RunbookStudio.g.resources")!);
        Assert.Contains(part, resources.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
        Assert.Contains(theme == "Dark" ? "royaldark" : "royallight", part);
    }
}
