using System.Reactive.Disposables;

using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

/// <summary>
/// Interaction logic for CloneRepositoryView.xaml
/// </summary>
public partial class CloneRepositoryView : ReactiveWindow<CloneRepositoryViewModel>
{
    public CloneRepositoryView()
    {
        InitializeComponent();

        // Bindings are made on each activation and disposed with cleanUp on deactivation, so they
        // never outlive the window.
        this.WhenActivated((CompositeDisposable cleanUp) =>
        {
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

            this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.CloneOptions, v => v.CloneOptionsList.ItemsSource).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
            // The selected clone option's view model (the list's SelectedValuePath) is written back
            // as the view model's Repsository, which in turn feeds the host below.
            this.Bind(ViewModel, vm => vm.Repsository, v => v.CloneOptionsList.SelectedValue).DisposeWith(cleanUp);
            // The host shows whatever view is registered for the chosen repository view model, so
            // changing the list selection swaps the panel.
            this.OneWayBind(ViewModel, vm => vm.Repsository, v => v.RepositorySelector.ViewModel).DisposeWith(cleanUp);
        });

    }
}
