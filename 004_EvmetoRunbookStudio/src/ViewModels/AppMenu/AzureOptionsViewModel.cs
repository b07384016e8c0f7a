/*
 * Edits the Azure refresh interval as a number of seconds and writes it back to the user options
 * as a TimeSpan on Save, so 90 becomes 00:01:30.
 */
using System;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;
public sealed class AzureOptionsViewModel : OptionsGroupViewModel
{
    public AzureOptionsViewModel(IUserOptions userOptions) : base("Azure", userOptions)
    {
        RefreshInterval = userOptions.AzureRefreshInterval.TotalSeconds;
    }

    public double RefreshInterval
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public override void Save()
    {
        UserOptions.AzureRefreshInterval = TimeSpan.FromSeconds(RefreshInterval);
    }
}
