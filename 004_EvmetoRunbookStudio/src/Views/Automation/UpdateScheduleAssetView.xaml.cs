/*
 * Shows a schedule asset's name and expiration, and lets the user toggle whether it is enabled and
 * edit its description. DisposeWith ties every binding to the activation scope.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation;

public partial class UpdateScheduleAssetView
{
    public UpdateScheduleAssetView()
    {
        InitializeComponent();

        this.WhenActivated(cleanUp =>
        {
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.ScheduleName, v => v.NameField.Text).DisposeWith(cleanUp);
            // A null expiration leaves the field empty. A set one is shown in UTC, in the
            // culture's general date/time pattern.
            this.OneWayBind(ViewModel, vm => vm.ExpirationDate, v => v.ExpirationField.Text, x => x?.ToUniversalTime().ToString("G") ?? string.Empty).DisposeWith(cleanUp);

            this.Bind(ViewModel, vm => vm.IsEnabled, v => v.IsEnabledButton.IsChecked).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionField.Text).DisposeWith(cleanUp);

            // The command goes straight onto the button's Command property instead of through
            // BindCommand.
            this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
        });
    }
}
