/*
 * Code-behind for a dialog that creates or edits an automation credential. Once activated, it
 * binds name, user name, description and both password boxes to the view model, each with
 * validation. It does not derive from ReactiveWindow; it implements IViewFor itself and stores the
 * view model in a dependency property, which WhenAnyValue and the bindings observe. A CredentialId
 * of zero marks a new credential and sets both the title and whether the name may be edited.
 */
using System.Security;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class AddOrUpdateCredentialAssetView : Window, IViewFor<AddOrUpdateAutomationCredentialViewModel>
    {
        public AddOrUpdateCredentialAssetView()
        {
            InitializeComponent();

            // Puts the cursor in the credential name box as soon as the window appears.
            Loaded += (_, _) => CredentialName.Focus();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                // For example, CredentialId 0 gives "New Credential" and any other id gives "Edit
                // Credential".
                this.OneWayBind(ViewModel, vm => vm.CredentialId, v => v.Title, x => x == 0 ? "New Credential" : "Edit Credential")
                    .DisposeWith(disposables);

                // The name is fixed after creation, so only a CredentialId of 0 leaves the box
                // enabled.
                this.OneWayBind(ViewModel, vm => vm.CredentialId, v => v.CredentialName.IsEnabled, x => x == 0)
                    .DisposeWith(disposables);

                this.BindValidation(ViewModel, v => v.CredentialName, nameof(ViewModel.CredentialName))
                    .DisposeWith(disposables);
                this.BindValidation(ViewModel, v => v.UserName, nameof(ViewModel.UserName))
                    .DisposeWith(disposables);
                this.BindValidation(ViewModel, v => v.Description, nameof(ViewModel.Description))
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.UserName, v => v.UserName.Text)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.CredentialName, v => v.CredentialName.Text)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text)
                    .DisposeWith(disposables);

                // The password and its confirmation are bound separately, and each has its own
                // validation binding, so an error for either shows on its own box.
                this.Bind(ViewModel, vm => vm.Password, v => v.Password.Password)
                    .DisposeWith(disposables);
                this.BindValidation(ViewModel, v => v.Password, nameof(ViewModel.Password))
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.ConfirmPassword, v => v.ConfirmPassword.Password)
                    .DisposeWith(disposables);
                this.BindValidation(ViewModel, v => v.ConfirmPassword, nameof(ViewModel.ConfirmPassword))
                    .DisposeWith(disposables);

                // The OK button receives the command object directly instead of going through
                // BindCommand.
                this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.Ok.Command)
                    .DisposeWith(disposables);

                // The two-way binding lets the view model close the dialog by assigning
                // DialogResult.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Untyped IViewFor access for ReactiveUI; setting a value of any other type throws
        /// InvalidCastException from the cast.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (AddOrUpdateAutomationCredentialViewModel)value;
        }

        /// <summary>
        /// The view model for this view. Automatically binds to the window's DataContext property
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel),
        typeof(AddOrUpdateAutomationCredentialViewModel),
        typeof(AddOrUpdateCredentialAssetView));

        /// <summary>
        /// Backed by ViewModelProperty, so each change raises a dependency property notification
        /// that WhenAnyValue picks up.
        /// </summary>
        public AddOrUpdateAutomationCredentialViewModel ViewModel
        {
            get => (AddOrUpdateAutomationCredentialViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
