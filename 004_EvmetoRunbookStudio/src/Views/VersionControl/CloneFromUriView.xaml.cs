/*
 * Binds a clone-from-address form to its view model while the control is active. It wires the
 * browse command, validation on the destination and source fields, the computed full path shown
 * read-only, and two-way text for the source address and destination. All bindings are disposed
 * through cleanUp on deactivation.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneFromUriView : ReactiveUserControl<CloneFromUriViewModel>
    {
        public CloneFromUriView()
        {
            InitializeComponent();
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton).DisposeWith(cleanUp);
                this.BindValidation(ViewModel, v => v.DestinationField, "Destination").DisposeWith(cleanUp);
                // The key is "Source", the view-model property that CloneUriField edits, not the
                // control's own name.
                this.BindValidation(ViewModel, v => v.CloneUriField, "Source").DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Source, v => v.CloneUriField.Text).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Destination, v => v.DestinationField.Text).DisposeWith(cleanUp);
            });
        }
    }
}
