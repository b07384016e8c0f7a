/*
 * Code-behind for the sign-in panel of a git host that needs only a personal access token. On
 * activation it shows the avatar, provider and user, switches between the editing and connected
 * panels on IsEditing, binds the token both ways with its validation, and wires the Connect,
 * Cancel, Edit and Disconnect buttons. Every binding goes into cleanUp, so all of them end when
 * the panel deactivates.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Sign-in panel of a git host reached with a personal access token only: the signed-in user
    /// while connected, the token while editing.
    /// </summary>
    public partial class BasicGitAuthenticationView : ReactiveUserControl<BasicGitAuthenticationViewModel>
    {
        public BasicGitAuthenticationView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The avatar arrives as a Base64 string and is turned into an image by the
                // converter. The null argument is the conversion hint.
                this.OneWayBind(ViewModel, vm => vm.Avatar, v => v.AvatarImage.Source, null, new Base64StringToImageConverter())
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.ProviderName, v => v.ProviderNameText.Text)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.UserName, v => v.UserNameText.Text)
                    .DisposeWith(cleanUp);

                // Editing shows the token field; otherwise the signed-in user is shown.
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.EditingPanel.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(cleanUp);
                // This is the inverse of the binding above, so exactly one of the two panels is
                // visible at a time.
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.ConnectedPanel.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                // Two-way, so what the user enters in the password field reaches
                // PersonalAccessToken.
                this.Bind(ViewModel, vm => vm.PersonalAccessToken, v => v.PersonalAccessTokenField.Password)
                    .DisposeWith(cleanUp);
                // Connects the validation of PersonalAccessToken to the password field.
                this.BindValidation(ViewModel, vm => vm.PersonalAccessToken, v => v.PersonalAccessTokenField)
                    .DisposeWith(cleanUp);

                // Connect and Cancel belong to the editing panel, while Edit and Disconnect belong
                // to the connected panel.
                this.BindCommand(ViewModel, vm => vm.Connect, v => v.ConnectButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Edit, v => v.EditButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Disconnect, v => v.DisconnectButton)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
