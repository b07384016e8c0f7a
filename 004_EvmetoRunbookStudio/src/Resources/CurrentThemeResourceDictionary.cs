/*
 * Builds a resource dictionary that merges one theme stylesheet from this assembly, chosen by the
 * saved Theme setting, so XAML can point at this single dictionary whichever theme is active.
 */
using Evmeto.RunbookStudio.Properties;
using System;
using System.Reflection;
using System.Windows;

namespace Evmeto.RunbookStudio.Resources
{
    public class CurrentThemeResourceDictionary : ResourceDictionary

    {
        public CurrentThemeResourceDictionary()
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            var themePath = ResolveThemePath();
            var source = Infragistics.Themes.ThemeBase.BuildLocationString(thisAssembly.FullName, themePath);
            MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(source) });
        }

        private static string ResolveThemePath()
        {
            // Any value other than exactly "Dark", including null or different casing, falls back
            // to the light theme.
            if (Settings.Default.Theme == "Dark")
            {
                return @"Styles\RoyalDark\RoyalDark.Extended.xaml";
            }
            else
            {
                return @"Styles\RoyalLight\RoyalLight.Extended.xaml";
            }
        }
    }
}
