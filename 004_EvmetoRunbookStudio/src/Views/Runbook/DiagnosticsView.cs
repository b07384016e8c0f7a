/*
 * Shows diagnostics text in a dialog whose OK and Copy buttons run the view model's Close and Copy
 * commands; text and DialogResult are bound both ways, so the view model can close the window by
 * setting DialogResult.
 */
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class DiagnosticsView : ReactiveWindow<DiagnosticsViewModel>
{
    public DiagnosticsView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.OkButton.Command));
            d(this.OneWayBind(ViewModel, vm => vm.Copy, v => v.CopyButton.Command));
            d(this.Bind(ViewModel, vm => vm.Diagnostics, v => v.Diagnostics.Text));
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
