/*
 * Displays one Git profile from a GitProfileViewModel. Each time the control is activated, it
 * copies the view model into DataContext and shows the avatar, name and email. It labels the
 * profile name when that profile is the current one and wires the Update and Delete buttons. Every
 * subscription is tied to the activation scope, so it is released when the control deactivates.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class GitProfileView : ReactiveUserControl<GitProfileViewModel>
{
    public GitProfileView()
    {
        InitializeComponent();

        this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                // The Delete button is collapsed whenever the command cannot execute, so it also
                // takes no layout space.
                this.WhenAnyObservable(x => x.ViewModel.Delete.CanExecute)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.DeleteButton.Visibility)
                    .DisposeWith(cleanUp);

                // Re-emits when either property changes. For example, name "Work" with IsCurrent
                // true shows "Work (Current)", and with IsCurrent false shows just "Work".
                this.WhenAnyValue(
                    x => x.ViewModel.ProfileName,
                    x => x.ViewModel.IsCurrent,
                    (name, isCurrent) => isCurrent ? $"{name} (Current)" : name)
                    .BindTo(this, x => x.ProfileNameText.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Profile, v => v.Avatar.Profile).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Email, v => v.EmailText.Text).DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Update, v => v.UpdateButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton).DisposeWith(cleanUp);
            }
        );
    }
}
