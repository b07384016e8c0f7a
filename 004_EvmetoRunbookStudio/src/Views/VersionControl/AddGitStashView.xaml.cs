/*
 * Binds the stash dialog to its view model during activation: the OK command, validation on the
 * message field, the override checkbox, the message text and the dialog result, each disposed
 * through cleanUp on deactivation.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddGitStashView.xaml
    /// </summary>
    public partial class AddGitStashView : ReactiveWindow<AddGitStashViewModel>
    {
        public AddGitStashView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // Setting DataContext from ViewModel lets XAML bindings in the window resolve
                // against the same view model.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton).DisposeWith(cleanUp);
                this.BindValidation(ViewModel, v => v.MessageField, nameof(ViewModel.Message)).DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.OverrideDefaultMessage, v => v.OverrideDefaultMessageCheckBox.IsChecked).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Message, v => v.MessageField.Text).DisposeWith(cleanUp);
                // This binding is two-way, so a result set by the view model reaches
                // Window.DialogResult.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
            });
        }
    }
}
