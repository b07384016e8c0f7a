/*
 * Holds editable appearance settings: two stroke colors and a theme name. The stored color strings
 * are parsed into Color values, with a fallback if parsing fails, and Save writes the values back
 * to the user options as strings.
 */
using System;
using System.Windows.Media;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class AppearanceOptionsViewModel : OptionsGroupViewModel
{
    private Color _activityStrokeColor;
    private Color _linkStrokeColor;
    private string _theme;

    public AppearanceOptionsViewModel(IUserOptions options) : base("Appearance", options)
    {
        // If a stored color string is not a valid format, DodgerBlue is used instead.
        ActivityStrokeColor = TryConvertColor(options.ActivityStrokeColor, Colors.DodgerBlue);
        LinkStrokeColor = TryConvertColor(options.LinkStrokeColor, Colors.DodgerBlue);
        Theme = options.ActiveTheme;
    }

    public Color ActivityStrokeColor
    {
        get => _activityStrokeColor;
        set => this.RaiseAndSetIfChanged(ref _activityStrokeColor, value);
    }

    public Color LinkStrokeColor
    {
        get => _linkStrokeColor;
        set => this.RaiseAndSetIfChanged(ref _linkStrokeColor, value);
    }

    public string Theme
    {
        get => _theme;
        set => this.RaiseAndSetIfChanged(ref _theme, value);
    }

    public override void Save()
    {
        // Color.ToString gives a hex string that ColorConverter can parse back when the view model
        // is next constructed.
        UserOptions.ActivityStrokeColor = ActivityStrokeColor.ToString();
        UserOptions.LinkStrokeColor = LinkStrokeColor.ToString();
        UserOptions.ActiveTheme = Theme;
    }

    private static Color TryConvertColor(string value, Color defaultColor)
    {
        // Only FormatException is caught, so any other exception from the converter reaches the
        // caller.
        try
        {
            return (Color)ColorConverter.ConvertFromString(value);
        }
        catch (FormatException)
        {
            return defaultColor;
        }
    }
}
